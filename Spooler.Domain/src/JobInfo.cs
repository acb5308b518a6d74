/*
 * Base metadata for a received print job, serialized with Json.NET, which builds it through the
 * attributed constructor.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Spooler.Domain;

public abstract class JobInfo
{
    public long? BillingCodeId;

    /// <summary>
    /// With Populate, Json.NET sets this field to the DefaultValue of true when the JSON has no
    /// IsParsable member.
    /// </summary>
    [DefaultValue(true)]
    [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
    public bool IsParsable = true;

	public JobInfo(){}

	/// <summary>
	/// Json.NET deserializes through this constructor; its dataFileSize argument is stored in Size.
	/// </summary>
	[JsonConstructor]
	public JobInfo(Guid id, string title, long dataFileSize, string queueName, string receivedUserName, Guid spoolerId,
		DateTime receivingStarted, string senderAddress)
	{
		Id = id;
		Title = title;
		Size = dataFileSize;
		QueueName = queueName;
		ReceivedUserName = receivedUserName;
		SpoolerId = spoolerId;
		ReceivingStarted = receivingStarted;
		SenderAddress = senderAddress;
	}

	public FinishingOptions? FinishingOptions { get; set; }

	public Guid Id { get; set; }

	public DateTime Printed { get; set; }

	public string QueueName { get; set; } = null!;

	/// <summary>
	/// In JSON this property is named "UserName", not ReceivedUserName.
	/// </summary>
	[JsonProperty("UserName")]
	public string ReceivedUserName { get; set; } = null!;

	public DateTime ReceivingStarted { get; set; }

	public string? WelsaRioUserName { get; set; }

	public string SenderAddress { get; set; } = null!;
	public long Size { get; set; }
	public Guid SpoolerId { get; set; }
	public Tag[]? Tags { get; set; }
	public string Title { get; set; } = null!;
	
	public bool NeedsSynchronization { get; set; }
	
	public bool EmergencyPrint { get; set; }
}
