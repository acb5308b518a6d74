using System;
using System.Threading.Tasks;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using WelsaRio.Api.Spooler.Models;

namespace WelsaRio.Api.Spooler
{
	[System.CodeDom.Compiler.GeneratedCode("NSwag", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public interface ISpooler
	{
		System.Threading.Tasks.Task SendAccessTokenAsync(AccessToken body);

		System.Threading.Tasks.Task SendAccessTokenAsync(AccessToken body, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task<PrintJobMetadata> SendJobAsync(FileParameter jobData, FinishingOptions finishingOptions);

		System.Threading.Tasks.Task<PrintJobMetadata> SendJobAsync(FileParameter jobData, FinishingOptions finishingOptions, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<System.Guid>> CheckJobDataAvailabilityAsync(System.Collections.Generic.IEnumerable<System.Guid> body);

		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<System.Guid>> CheckJobDataAvailabilityAsync(System.Collections.Generic.IEnumerable<System.Guid> body, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task<FileResponse> GetPrintJobDataAsync(System.Guid jobId, string singleUseToken, Vendor? vendor, string authorization, string deviceAuthorization);

		System.Threading.Tasks.Task<FileResponse> GetPrintJobDataAsync(System.Guid jobId, string singleUseToken, Vendor? vendor, string authorization, string deviceAuthorization, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task SendPrintJobDataAsync(System.Guid jobId, System.IO.Stream body);

		System.Threading.Tasks.Task SendPrintJobDataAsync(System.Guid jobId, System.IO.Stream body, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task<JobDataSingleUseToken> GetTemporaryTokenForJobDataAsync(System.Guid jobId, string authorization, string deviceAuthorization);

		System.Threading.Tasks.Task<JobDataSingleUseToken> GetTemporaryTokenForJobDataAsync(System.Guid jobId, string authorization, string deviceAuthorization, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task SendPrintJobMetadataAsync(System.Guid jobId, PrintJobMetadata body);

		System.Threading.Tasks.Task SendPrintJobMetadataAsync(System.Guid jobId, PrintJobMetadata body, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task<Response> GetConfigurationAsync();

		System.Threading.Tasks.Task<Response> GetConfigurationAsync(System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task SelectSiteServerAsync(SiteServerBody body);

		System.Threading.Tasks.Task SelectSiteServerAsync(SiteServerBody body, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task RefreshRemoteEdgeSiteServersAsync(string authorization);

		System.Threading.Tasks.Task RefreshRemoteEdgeSiteServersAsync(string authorization, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task<SpoolerInformation> GetSpoolerInformationAsync();

		System.Threading.Tasks.Task<SpoolerInformation> GetSpoolerInformationAsync(System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task GetLivenessAsync();

		System.Threading.Tasks.Task GetLivenessAsync(System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task GetReadinessAsync();

		System.Threading.Tasks.Task GetReadinessAsync(System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task DeployPrintQueueAsync(string username, DeployedPrintQueue body);

		System.Threading.Tasks.Task DeployPrintQueueAsync(string username, DeployedPrintQueue body, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<DeployedPrintQueue>> GetDeployedPrintQueuesAsync(string username);

		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<DeployedPrintQueue>> GetDeployedPrintQueuesAsync(string username, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task DeleteDeployedPrintQueueAsync(string queueName, string username);

		System.Threading.Tasks.Task DeleteDeployedPrintQueueAsync(string queueName, string username, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<Device>> GetEmergencyDevicesAsync();

		System.Threading.Tasks.Task<System.Collections.Generic.ICollection<Device>> GetEmergencyDevicesAsync(System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task ReleaseJobAsync(System.Guid jobId, long deviceId);

		System.Threading.Tasks.Task ReleaseJobAsync(System.Guid jobId, long deviceId, System.Threading.CancellationToken cancellationToken);

		System.Threading.Tasks.Task DeleteJobAsync(System.Guid jobId);

		System.Threading.Tasks.Task DeleteJobAsync(System.Guid jobId, System.Threading.CancellationToken cancellationToken);

		ISpooler WithToken(string accessToken);
	}
}
