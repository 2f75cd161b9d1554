using System;

namespace ManagedMD
{
	/// <summary>
	/// Values are the one-byte element-type codes used in signature blobs.
	/// </summary>
	internal enum CorElementType: byte
	{
		End            = 0x00,
		Void           = 0x01,
		Boolean        = 0x02,
		Char           = 0x03,
		I1             = 0x04,
		U1             = 0x05,
		I2             = 0x06,
		U2             = 0x07,
		I4             = 0x08,
		U4             = 0x09,
		I8             = 0x0a,
		U8             = 0x0b,
		R4             = 0x0c,
		R8             = 0x0d,
		String         = 0x0e,
		Ptr            = 0x0F, //Followed by <type> token
		ByRef          = 0x10, //Followed by <type> token
		ValueType      = 0x11, //Followed by TypeDef or TypeRef token
		Class          = 0x12, //Followed by TypeDef or TypeRef token
		Array          = 0x14, //Followed by type 
		TypedByRef     = 0x16,
		I              = 0x18,
		U              = 0x19,
		FnPtr          = 0x1B, //Followed by full method signature
		Object         = 0x1C,
		szArray        = 0x1D, //Followed by type
		CModReqd       = 0x1F, //Required C modifier: E_T_CMOD_REQD <mdTypeRef/mdTypeDef>
		CModOpt        = 0x20, //Optional C modifier: E_T_CMOD_OPT <mdTypeRef/mdTypeDef>
		Internal       = 0x21, //Integernal
		/// <summary>
		/// Modifier and Pinned are combined with the element type that follows.
		/// </summary>
		Modifier       = 0x40, //Or'd with following element types
		Sentinel       = 0x41, //Sentinel for varargs method signature
		Pinned         = 0x45,  //Or'd with following element types
	}

	public enum ControlFlow
	{
		META      , // metadata
		CALL	  , // System.Call
		BRANCH	  , // System.Branch
		COND_BRANCH, // System.Cond_Branch
		PHI		  , // System.Phi
		THROW	  , // System.Throw
		BREAK	  , // System.Break
		RETURN	  , // System.Return
		NEXT	   // System.Next
	}

	public enum ColumnType
	{
		/// <summary>
		/// Kept below 256 so these never collide with CodedIndex values.
		/// </summary>
		FourBytes = 128,
		TwoBytes = 129,
		IndexBlob = 130,
		IndexUS = 131,
		IndexString = 132,
		IndexGuid = 133
	}

	public enum CodedIndex
	{
		/// <summary>
		/// Min equals the first coded index and Max is one past the last, so range checks use Min
		/// &lt;= x &lt; Max.
		/// </summary>
		Min = 256,
		HasConst = 256, // A HasConst type - it is a Param, Field, or Property.
		HasCustomAttribute = 257, // A HasCustomAttribute type - it is one of 21 types. 
		CustomAttributeType = 258, // A CustomAttributeType type - it is either a MethodDef or a MemberRef. 
		HasDeclSecurity = 259, // A HasDeclSecurity type - it is a TypeDef, MethodDef, or Assembly type.
		TypeDefOrRef = 260,
		Implementation = 261, // An Implementation type - it is a File, AssemblyRef, or ExportedType.
		HasFieldMarshal = 262, // A HasFieldMarshal type - it is a FieldDef or a Param
		MemberForwarded = 263, // A MemberForwarded type - it may be a MethodDef or a FieldDef. 
		MemberRefParent = 264, // A MemberRefParent type - it may be a TypeRef, ModuleRef, TypeDef, TypeSpec or MethodDef 
		MethodDefOrRef = 265, // A MethodDefOrRef type - it is a MethodDef or a MemberRef. 
		HasSemantics = 266,
		ResolutionScope = 267,
		TypeOrMethodDef = 268,
		Max= 269
	}
	/// <summary>
	/// Metadata table numbers, as in the top byte of a token. None stands for an unused tag of a
	/// coded index and names no table.
	/// </summary>
	public enum TableType
	{
		Min = 0,
		Module = 0x00, TypeRef = 0x01, TypeDef = 0x02, FieldPtr = 0x03, Field = 0x04, MethodPtr = 0x05,
		MethodDef = 0x06, ParamPtr = 0x07, Param = 0x08, InterfaceImpl = 0x09, MemberRef = 0x0A,
		Constant = 0x0B, CustomAttribute = 0x0C, FieldMarshal = 0x0D, DeclSecurity = 0x0E,
		ClassLayout = 0x0F, FieldLayout = 0x10, StandAloneSig = 0x11, EventMap = 0x12, EventPtr = 0x13,
		Event = 0x14, PropertyMap = 0x15, PropertyPtr = 0x16, Property = 0x17, MethodSemantics = 0x18,
		MethodImpl = 0x19, ModuleRef = 0x1A, TypeSpec = 0x1B, ImplMap = 0x1C, FieldRVA = 0x1D,
		ENCLog = 0x1E, ENCMap = 0x1F, Assembly = 0x20, AssemblyProcessor = 0x21, AssemblyOS = 0x22,
		AssemblyRef = 0x23, AssemblyRefProcessor = 0x24, AssemblyRefOS = 0x25, File = 0x26,
		ExportedType = 0x27, ManifestResource = 0x28, NestedClass = 0x29, GenericParam = 0x2A,
		MethodSpec = 0x2B, GenericParamConstraint = 0x2C,
		Max = 45,
		None = 0xFF
	}

	/// <summary>
	/// Operand kinds of the opcode table. PrimaryMask selects the kind; ShortInline is a separate
	/// bit for the one-byte (or, for InlineR, four-byte) form.
	/// </summary>
	[Flags]
	public enum OperandParams
	{
		InlineNone = 0,
		InlineVar = 1,
		InlineI = 2,
		InlineBrTarget = 3,
		InlineMethod = 4,
		InlineField = 5,
		InlineType = 6,
		InlineString = 7,
		InlineSig = 8,
		InlineRVA = 9,
		InlineTok = 10,
		InlineR = 11,
		InlineI8 = 12,
		InlineSwitch = 13,
		InlinePhi = 14,
		PrimaryMask = 0xFF,
		ShortInline = 0x100,
		ShortInlineVar = ShortInline | InlineVar,
		ShortInlineI = ShortInline | InlineI,
		ShortInlineBrTarget = ShortInline | InlineBrTarget,
		ShortInlineR = ShortInline | InlineR
	}
}
