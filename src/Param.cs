/*
 * Represents one method parameter: a Param table row, a placeholder for a parameter without a row
 * (token 0, named "Arg_n"), or the synthetic 'this'.
 */
namespace ManagedMD
{
	using System;
	
	public class Param : MDObject
	{
		internal Method m_Method;
		
		public readonly ManagedMD.Type Type;
		public readonly byte ElementType;
		public readonly ushort Flags;
		public readonly ushort Sequence;
		public readonly string Name;
		
		public Param(Module module, uint token, ushort sequence, Method method) : base(module, token)
		{
			if (token != 0 && (token >> 24) != (uint) TableType.Param)
				throw new System.Exception("Can not create a Param object from a non-Param token");
			
			m_Module = module;
			m_Method = method;
			
			if (token != 0)
			{
				Table t = module.GetTable(TableType.Param);
				object[] o = t.ReadRecord(token & 0xffffff);
				Flags = (ushort) o[0];
				Sequence = (ushort) o[1];
				Name = (string) o[2];
			}
			else
			{
				Sequence = sequence;
				Name = "Arg_" + sequence;
			}
			
			// Sequence is 1-based while signature arguments are 0-based, so sequence 2 reads
			// argument 1.
			method.Sig.GetArgumentInfo(Sequence - 1, out this.ElementType, out this.Type);
		}
		
		/// <summary>
		/// Token 0x08000000 points into the Param table with row 0, so no row is read.
		/// </summary>
		public Param(Method method) : base(method.Module, 0x08000000)
		{
			// The synthetic 'this' is a class, the method's declaring type.
			ElementType = ManagedMD.ElementType.CLASS;
			Type = method.Type;
			Name = "'this'";
		}
		
		public override string ToString()
		{
			return "#" + Sequence + " " + Name + " Flags=" + Flags;
		}
	}
}
