/*
 * Registers the IPP server's services in the dependency-injection container. The job metadata
 * store is in memory and shared by the whole application, the strict request validator is created
 * anew on each resolve, and each IPP operation type is scoped. A factory delegate maps an
 * operation id to an operation through a static table and resolves that type from the same scope.
 * Unknown ids log a warning and fall back to UnsupportedOperation. IppHandler is registered
 * scoped.
 */
using Ipp.Core;
using Ipp.Server.IppHandling;
using Ipp.Server.IppHandling.MessageValidation;
using Ipp.Server.IppHandling.Operations;
using Ipp.Server.JobRepository;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Ipp.Server
{
    public static class IppServerInstaller
    {
        public static void InstallIppServer(this IServiceCollection services)
        {
            // A singleton, so job metadata registered here outlives individual requests but exists
            // only in process memory.
            services.AddSingleton<IJobIppMetadataRepository, MemoryJobIppMetadataRepository>();
            services.AddTransient<IRequestMessageValidator, StrictRequestMessageValidator>();
            services.AddScoped<CancelJobOperation>();
            services.AddScoped<CreateJobOperation>();
            services.AddScoped<CupsGetPrintersOperation>();
            services.AddScoped<GetJobAttributesOperation>();
            services.AddScoped<GetJobsOperation>();
            services.AddScoped<GetPrinterAttributesOperation>();
            services.AddScoped<PrintJobOperation>();
            services.AddScoped<SendDocumentOperation>();
            services.AddScoped<UnsupportedOperation>();
            services.AddScoped<ValidateJobOperation>();
            // The delegate captures ctx, the provider it was resolved from, so operations it
            // returns are scoped instances shared within that scope.
            services.AddScoped<Func<OperationId, IppOperation>>((ctx) =>
            {
                return (operationId) =>
                {
                    if (ippOperationMapping.TryGetValue(operationId, out var operationType))
                    {
                        // The mapped type must also be registered above; otherwise GetService
                        // returns null and the cast passes that null on.
                        return (IppOperation)ctx.GetService(operationType);
                    }
                    ctx.GetService<ILoggerFactory>()
                        .CreateLogger("IppOperationFactory")
                        .LogWarning($"Received message with unknown operation id [{operationId}].");
                    return ctx.GetService<UnsupportedOperation>();
                };
            });
            services.AddScoped<IIppHandler, IppHandler>();
        }

        /// <summary>
        /// Adding an operation needs an entry here and an AddScoped registration.
        /// UnsupportedOperation has no entry and is reached only through the fallback.
        /// </summary>
        private static readonly Dictionary<OperationId, Type> ippOperationMapping = new Dictionary<OperationId, Type>()
        {
            { OperationId.GetPrinterAttributes, typeof(GetPrinterAttributesOperation) },
            { OperationId.CupsGetPrinters, typeof(CupsGetPrintersOperation) },
            { OperationId.PrintJob, typeof(PrintJobOperation) },
            { OperationId.CancelJob, typeof(CancelJobOperation) },
            { OperationId.CreateJob, typeof(CreateJobOperation) },
            { OperationId.SendDocument, typeof(SendDocumentOperation) },
            { OperationId.ValidateJob, typeof(ValidateJobOperation) },
            { OperationId.GetJobAttributes, typeof(GetJobAttributesOperation) },
            { OperationId.GetJobs, typeof(GetJobsOperation) },            
        };
    }
}
