using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelsaRio.Api.Spooler.Models
{
	public class AccessToken
	{
		[JsonProperty("nonce")]
		public string Nonce { get; set; }

		[JsonProperty("accessToken")]
		public string AccessToken1 { get; set; }
	}

	public class Job
	{
		[JsonProperty("spoolerId")]
		public Guid SpoolerId { get; set; }

		[JsonProperty("jobId")]
		public Guid JobId { get; set; }

		[JsonProperty("jobTitle")]
		public string JobTitle { get; set; }

		[JsonProperty("owner")]
		public string Owner { get; set; }

		[JsonProperty("queueName")]
		public string QueueName { get; set; }

		[JsonProperty("fileSize")]
		public long FileSize { get; set; }

		[JsonProperty("originAddress")]
		public string OriginAddress { get; set; }

		[JsonProperty("properties")]
		public BaseJobProperties Properties { get; set; }

		[JsonProperty("originBillingCodeId")]
		public long? OriginBillingCodeId { get; set; }
	}

	public class PrintJobMetadata : Job
	{
		[JsonProperty("receivingStarted")]
		public DateTime? ReceivingStarted { get; set; }
	}

	/// <summary>
	/// Sent with a "kind" property naming the subtype.
	/// </summary>
	public class BaseJobProperties
	{
	}

	public class JobProperties : BaseJobProperties
	{
		[JsonProperty("jobLanguages", ItemConverterType = typeof(StringEnumConverter))]
		public ICollection<JobLanguage> JobLanguages { get; set; }

		[JsonProperty("pages")]
		public int? Pages { get; set; }

		[JsonProperty("copies")]
		public int? Copies { get; set; }

		[JsonProperty("sides")]
		[JsonConverter(typeof(StringEnumConverter))]
		public Sides? Sides { get; set; }

		[JsonProperty("isColor")]
		public bool? IsColor { get; set; }

		[JsonProperty("medias")]
		public ICollection<Media> Medias { get; set; }
	}

	public class JobProperties3D : BaseJobProperties
	{
		[JsonProperty("printerType")]
		[JsonConverter(typeof(StringEnumConverter))]
		public PrinterType? PrinterType { get; set; }

		[JsonProperty("printDurationInMins")]
		public int? PrintDurationInMins { get; set; }

		[JsonProperty("materials")]
		public ICollection<Material> Materials { get; set; }
	}

	public class Material
	{
		[JsonProperty("lengthInMm")]
		public long? LengthInMm { get; set; }

		[JsonProperty("materialType")]
		[JsonConverter(typeof(StringEnumConverter))]
		public MaterialType? MaterialType { get; set; }
	}

	public enum MaterialType
	{
		Pla, Pva, Abs, Hips, PlaMax, PlaLite, PlaHtpro, NonOilen, PlaExtfil, Petg
	}

	public enum PrinterType
	{
		DeeGreen, DeeRed, DeeBlue
	}

	public class Media
	{
		[JsonProperty("size")]
		public MediaSize Size { get; set; }

		[JsonProperty("sheetCount")]
		public int SheetCount { get; set; }

		[JsonProperty("type")]
		[JsonConverter(typeof(StringEnumConverter))]
		public MediaType? Type { get; set; }

		[JsonProperty("pageGroups")]
		public ICollection<PageGroup> PageGroups { get; set; }
	}

	public enum MediaType
	{
		Plain, NonStandard
	}

	public class MediaSize
	{
		[JsonProperty("height")]
		public int Height { get; set; }

		[JsonProperty("width")]
		public int Width { get; set; }

		[JsonProperty("format")]
		public string Format { get; set; }
	}

	public class PageGroup
	{
		[JsonProperty("color")]
		[JsonConverter(typeof(StringEnumConverter))]
		public PageColor Color { get; set; }

		[JsonProperty("count")]
		public int Count { get; set; }

		[JsonProperty("colorCoverage")]
		public ColorCoverage ColorCoverage { get; set; }
	}

	public enum PageColor
	{
		Blank, BlackAndWhite, Color
	}

	public class ColorCoverage
	{
		[JsonProperty("c")]
		public double C { get; set; }

		[JsonProperty("m")]
		public double M { get; set; }

		[JsonProperty("y")]
		public double Y { get; set; }

		[JsonProperty("k")]
		public double K { get; set; }

		[JsonProperty("gray")]
		public double Gray { get; set; }

		[JsonProperty("area")]
		public double Area { get; set; }
	}

	public enum Sides
	{
		ONE_SIDED, TWO_SIDED_LONG_EDGE, TWO_SIDED_SHORT_EDGE
	}

	public enum Binding
	{
		NONE, TOP, LEFT, RIGHT, LONG_EDGE, SHORT_EDGE
	}

	public enum Folding
	{
		NONE, IN_HALF, IN_HALF_ALL_TOGETHER, LETTER, Z_SHAPED
	}

	public enum PageOrientation
	{
		UNSET, PORTRAIT, LANDSCAPE
	}

	public class PageRange
	{
		[JsonProperty("first")]
		public int? First { get; set; }

		[JsonProperty("last")]
		public int? Last { get; set; }
	}

	public class PjlReplace
	{
		[JsonProperty("find")]
		public string Find { get; set; }

		[JsonProperty("replace")]
		public string Replace { get; set; }

		[JsonProperty("addWhenNotFound")]
		public bool AddWhenNotFound { get; set; } = true;
	}

	public class Watermark
	{
		[JsonProperty("text")]
		public string Text { get; set; }

		[JsonProperty("color")]
		public string Color { get; set; }

		[JsonProperty("fontSize")]
		public int? FontSize { get; set; }

		[JsonProperty("rotation")]
		public int? Rotation { get; set; }

		[JsonProperty("position")]
		[JsonConverter(typeof(StringEnumConverter))]
		public WatermarkPosition? Position { get; set; }
	}

	public class DeployedPrintQueue
	{
		[JsonProperty("queueName")]
		public string QueueName { get; set; }

		[JsonProperty("displayName")]
		public string DisplayName { get; set; }

		[JsonProperty("driver")]
		public Driver Driver { get; set; }
	}

	public class Driver
	{
		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("nativeConfiguration")]
		public string NativeConfiguration { get; set; }
	}

	public class Device
	{
		[JsonProperty("id")]
		public long Id { get; set; }

		[JsonProperty("printingEndpoint")]
		public string PrintingEndpoint { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("location")]
		public string Location { get; set; }

		[JsonProperty("jobEncoding")]
		public string JobEncoding { get; set; }

		[JsonProperty("vendor")]
		[JsonConverter(typeof(StringEnumConverter))]
		public DeviceVendor? Vendor { get; set; }
	}

	public class SpoolerInformation
	{
		[JsonProperty("version")]
		public string Version { get; set; }

		[JsonProperty("availableFeatures", ItemConverterType = typeof(StringEnumConverter))]
		public ICollection<Features> AvailableFeatures { get; set; }
	}

	/// <summary>
	/// Optional parts of the spooler API that a spooler reports in its information.
	/// </summary>
	public enum Features
	{
		JobDataSingleUseToken, JobDataAvailability, EmergencyPrint, DeployedPrintQueues
	}

	public class SiteServerBody
	{
		[JsonProperty("siteServerAlias")]
		public string SiteServerAlias { get; set; }
	}

	public class JobDataSingleUseToken
	{
		[JsonProperty("token")]
		public string Token { get; set; }
	}

	/// <summary>
	/// The configuration object the spooler returns; its fields are kept as they come.
	/// </summary>
	public class Response
	{
		[JsonExtensionData]
		public IDictionary<string, object> AdditionalProperties { get; set; } = new Dictionary<string, object>();
	}

	public class Command
	{
		public Guid? CorrelationId { get; set; }
	}

	public class SendAccessTokenCommand : Command
	{
		public string Nonce { get; set; }

		public bool ClearCachedCredentials { get; set; }
	}

	public class SendCachedAccessTokenCommand : Command
	{
		public string Nonce { get; set; }
	}

	public class ShowNotificationCommand : Command
	{
		public string NotificationMessage { get; set; }
	}

	public class ConnectionStatusChangedCommand : Command
	{
		public bool IsAvailable { get; set; }
	}

	public class ShowUndeliveredJobNotificationCommand : Command
	{
		public string JobTitle { get; set; }

		public ShowUndeliveredJobNotificationCommandErrorCode? ErrorCode { get; set; }
	}

	public enum ShowUndeliveredJobNotificationCommandErrorCode
	{
		AccessDenied, UserOffline
	}

	public class ShowEmergencyPrintCommand : Command
	{
		public Guid JobId { get; set; }

		public string JobTitle { get; set; }
	}
}
