namespace WelsaRio.Api.Spooler.Models
{
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public enum AuthenticationType
	{
		[System.Runtime.Serialization.EnumMember(Value = @"DomainUsername")]
		DomainUsername = 0,
		[System.Runtime.Serialization.EnumMember(Value = @"DomainUsernameFromClient")]
		DomainUsernameFromClient = 1,
		[System.Runtime.Serialization.EnumMember(Value = @"UsernameAndPassword")]
		UsernameAndPassword = 2,
		[System.Runtime.Serialization.EnumMember(Value = @"StoredUsername")]
		StoredUsername = 3,
		[System.Runtime.Serialization.EnumMember(Value = @"Username")]
		Username = 4,
		[System.Runtime.Serialization.EnumMember(Value = @"Card")]
		Card = 5,
		[System.Runtime.Serialization.EnumMember(Value = @"CardPlain")]
		CardPlain = 6,
		[System.Runtime.Serialization.EnumMember(Value = @"Pin")]
		Pin = 7,
		[System.Runtime.Serialization.EnumMember(Value = @"PinPlain")]
		PinPlain = 8,
	}
}
