namespace WelsaRio.Api.Spooler.Models
{
	using System = global::System;

	[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
	public enum DeviceVendor
	{
		[System.Runtime.Serialization.EnumMember(Value = @"Unknown")]
		Unknown = 0,
		[System.Runtime.Serialization.EnumMember(Value = @"SyvozaJalnevo")]
		SyvozaJalnevo = 1,
		[System.Runtime.Serialization.EnumMember(Value = @"Xerox")]
		Xerox = 2,
		[System.Runtime.Serialization.EnumMember(Value = @"Epson")]
		Epson = 3,
		[System.Runtime.Serialization.EnumMember(Value = @"Toshiba")]
		Toshiba = 4,
		[System.Runtime.Serialization.EnumMember(Value = @"Sharp")]
		Sharp = 5,
		[System.Runtime.Serialization.EnumMember(Value = @"Ricoh")]
		Ricoh = 6,
		[System.Runtime.Serialization.EnumMember(Value = @"Samsung")]
		Samsung = 7,
		[System.Runtime.Serialization.EnumMember(Value = @"Develop")]
		Develop = 8,
		[System.Runtime.Serialization.EnumMember(Value = @"Olivetti")]
		Olivetti = 9,
		[System.Runtime.Serialization.EnumMember(Value = @"FujiXerox")]
		FujiXerox = 10,
		[System.Runtime.Serialization.EnumMember(Value = @"FujiXeroxXcp")]
		FujiXeroxXcp = 11,
		[System.Runtime.Serialization.EnumMember(Value = @"FujifilmBi")]
		FujifilmBi = 12,
		[System.Runtime.Serialization.EnumMember(Value = @"FujifilmBiAip7")]
		FujifilmBiAip7 = 13,
		[System.Runtime.Serialization.EnumMember(Value = @"Oki")]
		Oki = 14,
		[System.Runtime.Serialization.EnumMember(Value = @"Lexmark")]
		Lexmark = 15,
		[System.Runtime.Serialization.EnumMember(Value = @"HP")]
		HP = 16,
		[System.Runtime.Serialization.EnumMember(Value = @"Be3D")]
		Be3D = 17,
		[System.Runtime.Serialization.EnumMember(Value = @"OkiSxp")]
		OkiSxp = 18,
	}
}
