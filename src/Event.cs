/*
 * Wraps one row of a module's Event table, addressed by a token whose high byte names the table
 * and whose low 24 bits give the row. The constructor copies the flags, name and event-type token
 * at once. The event's type is looked up in the module only when first asked for, and ToString
 * prints it before the event name.
 */
using System;
using System.Text;
using ManagedMD.Utils;

namespace ManagedMD {
    public class Event : MDObject {
        internal Type m_Type;
        private Type m_EventType;
        
        public readonly ushort Flags;
        public readonly string Name;
        public readonly uint EventTypeToken;

        public Event(Module module, uint token) : base(module, token) {
            // The high byte must be the Event table; the low 24 bits, masked off below, are the
            // 1-based row passed to ReadRecord.
            if ((token >> 24) == (uint) TableType.Event) {
                Table et = module.GetTable(TableType.Event); // Get table
                object[] rc = et.ReadRecord(token & 0x00FFFFFF); // Read and extract record
                Flags = (ushort)       rc[0];
                Name = (string)        rc[1];
                EventTypeToken = (uint)rc[2];
            } else
                throw new System.Exception("Can not create an Event object from a non-Event token");
        }

        public Type Type {
            get {
                return m_Type;
            }
        }

        public Type EventType {
            get {
                // Looked up once and then cached, so later reads skip the module lookup.
                if (m_EventType == null) m_EventType = Module.GetType(EventTypeToken);
                return m_EventType;
            }
        }

        public override string ToString() {

            StringBuilder builder = new StringBuilder();
            // An empty namespace adds no leading dot, so a type X in no namespace and an event Y
            // print as "X Y".
            if (EventType.NameSpace.Length != 0) builder.Append(EventType.NameSpace).Append(".");
            builder.Append(EventType.Name).Append(" ");
            builder.Append(Name);
            return builder.ToString();
        }
    }
}
