/*
 * Collects the custom attribute rows of a module that belong to one parent, pairing each with its
 * constructor method and raw value blob. GetCustomAttributes walks the whole CustomAttribute table
 * and keeps every row whose first column equals the given parent value exactly.
 */
using System.Collections;
using ManagedMD.Utils;

namespace ManagedMD {
    public class CustomAttribute {
        public uint Parent;
        public Method TypeCtor;
        public SubArray Value;
        public CustomAttribute(uint parent, Method ctor, SubArray val) {
            Parent = parent;
            TypeCtor = ctor;
            Value = val;
        }
        public static CustomAttribute[] GetCustomAttributes(Module module, uint parent) {
            ArrayList list = new ArrayList();
            Table CustomAttribute = module.GetTable(TableType.CustomAttribute);
            if (CustomAttribute == null) return new CustomAttribute[0];
            // Rows are numbered from 1, so the loop runs from 1 through Length inclusive; a table
            // with no matching rows yields an empty array.
            for (uint x = 1; x <= CustomAttribute.Length; x++) {
                object[] row = CustomAttribute.ReadRecord(x);
                uint ptoken = (uint) row[0];
                if (ptoken == parent) {
                    uint typectortoken = (uint) row[1];
                    CustomAttribute ca = new CustomAttribute(parent, module.GetMethod(typectortoken), (SubArray) row[2]);
                    list.Add(ca);
                }
            }
            return (CustomAttribute[]) list.ToArray(typeof(CustomAttribute));
        }
    } 
}
