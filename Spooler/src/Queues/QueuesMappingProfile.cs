/*
 * Registers AutoMapper maps in both directions between the job service's driver and queue models
 * and the local descriptors. Direct queues map DeviceName to DisplayName and Name to QueueName.
 * Their driver is left unset on the descriptor.
 */
using AutoMapper;
using Spooler.Queues.Management;
using WelsaRio.Api.JobService.Models;
using WelsaRio.Api.Spooler.Models;

namespace Spooler.Queues;

public class QueuesMappingProfile : Profile
{
    public QueuesMappingProfile()
    {
        CreateMap<Driver, DriverDescriptor>().ReverseMap();

        CreateMap<DeployedPrintQueue, PrintQueueDescriptor>()
            .ReverseMap();

        CreateMap<DirectQueue, PrintQueueDescriptor>()
            .ForMember(descriptor => descriptor.DisplayName, opts => opts.MapFrom(queue => queue.DeviceName))
            .ForMember(descriptor => descriptor.QueueName, opts => opts.MapFrom(queue => queue.Name))
            .ForMember(descriptor => descriptor.Driver, opts => opts.Ignore())
            .ReverseMap();
    }
}
