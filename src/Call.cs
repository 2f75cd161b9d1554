using System;
using System.Reflection.Emit;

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
		/// <summary>
		/// GetRuntimeType tests against this value as 0x1D.
		/// </summary>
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
}
