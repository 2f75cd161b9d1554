/*
 * Reads one row of the Property metadata table into a Property object. The token's top byte must
 * name the Property table, and its low 24 bits give the row, whose columns are the flags, the name
 * and the offset of the type signature blob. ToString prints the signature followed by the name.
 */
using System;
using ManagedMD.Utils;

namespace ManagedMD
{
    public class Property : MDObject
    { 
        public readonly ushort Flags;
        public readonly string Name;
        internal Type m_Type;
        private readonly Signature m_TypeSig;

        public Property(Module module, uint token) : base(module, token)
        {
            if (token >> 24 != (uint)TableType.Property)
                throw new Exception("Can not create a Property object from a non-Property token");
            Table property = module.GetTable(TableType.Property);
            object[] p = property.ReadRecord(token & 0xFFFFFF);    
            Flags = (ushort)p[0];
            Name = (string)p[1];
            m_TypeSig = new Signature(m_Module, ((SubArray)p[2]).Beginning);
        }

        public Type Type
        {
            // m_Type is not set by the constructor, so this stays null until something in the
            // assembly assigns it.
            get { return m_Type; }
        }

        public Signature TypeSig
        {
            get { return m_TypeSig; }
        }

        public override string ToString()
        {
            System.Text.StringBuilder buffer = new System.Text.StringBuilder();
            buffer.Append(TypeSig.ToString("")).Append(" ");
            buffer.Append(Name);

            return buffer.ToString();
        }
    }
}
