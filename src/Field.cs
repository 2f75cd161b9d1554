/*
 * Describes a field taken from either a Field table row or a MemberRef row, both keyed by a token
 * whose high byte picks the table. Each form yields a name and a signature blob; only the
 * MemberRef form also resolves its parent type during construction. The blob is parsed into a
 * Signature object lazily, and that object is shared by Signature and ReturnType. ToString puts
 * the owning type in front when one is known.
 */
using System;
using System.Text;
using ManagedMD.Utils;

namespace ManagedMD {
    public class Field : MDObject {
        internal Type m_Type;
        
        public readonly ushort Flags;
        public readonly string Name;
        private string m_sSignature;
        private byte[] m_abSignature;
        private Signature m_Sig;

        public Field(Module module, uint token) : base(module, token) {
            if ((token >> 24) == (uint) TableType.Field) {
                Table ft = module.GetTable(TableType.Field); // Get table
                object[] rc = ft.ReadRecord(token & 0x00FFFFFF); // Read and extract record
                Flags = (ushort)       rc[0];
                Name = (string)        rc[1];
                m_abSignature = ((SubArray)  rc[2]).ToArray();
            } else if ((token >> 24) == (uint) TableType.MemberRef) {
                Table mrt = module.GetTable(TableType.MemberRef); // Get table
                object[] rc = mrt.ReadRecord(token & 0x00FFFFFF); // Read and extract record
                // MemberRef rows carry no flags column, so Flags stays 0 in this form; the first
                // column is the parent token, which is resolved to a type below.
                uint tkParent  = (uint)   rc[0];
                Name = (string)        rc[1];
                m_abSignature = ((SubArray)  rc[2]).ToArray();
                m_Type = module.GetType(tkParent);
            } else
                throw new System.Exception("Can not create a Field object from a non-Field token");
        }

        public Type Type {
            get {
                return m_Type;
            }
        }

        public string Signature {
            get {
                // Built once and cached as the signature's text, a space, then the field name; the
                // parsed Signature is kept for ReturnType to reuse.
                if (m_sSignature == null) {
                    if (m_Sig == null) m_Sig = new Signature(m_Module, m_abSignature);
                    m_sSignature = m_Sig.ToString() + " " + Name;
                }
                return m_sSignature;
            }
        }

        public ManagedMD.Type ReturnType {
            get {
                if (m_Sig == null) m_Sig = new Signature(m_Module, m_abSignature);
                ManagedMD.Type rettype;
                byte refcount;
                // Index -1 is requested, and the ref count reported alongside it is discarded, so
                // only the type is returned.
                m_Sig.GetArgumentInfo(-1, out refcount, out rettype);
                return rettype;
            }
        }

        public override string ToString() {

            StringBuilder builder = new StringBuilder();
            // When no owning type is known, only the signature text is printed.
            if (m_Type != null) {
                if (m_Type.NameSpace.Length != 0) builder.Append(m_Type.NameSpace).Append(".");
                builder.Append(m_Type.Name).Append(" ");
            }
            builder.Append(Signature);
            return builder.ToString();
        }
    }
}
