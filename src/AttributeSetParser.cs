/*
 * Decodes a binary declarative-security blob into security attribute objects and then into a
 * PermissionSet. ParseAttributeSet checks the leading '.' marker and reads the attribute count.
 * ParseAttribute reads each attribute's type name and byte size, and MakeAttributeInstance creates
 * the attribute through reflection and applies its named arguments through SetField or
 * SetProperty. Every reader shares one position index passed by ref, so each helper moves it past
 * exactly the bytes it consumed, and calls must follow the blob's order. Multi-byte integers are
 * read little-endian, and lengths use a compressed 1-, 2- or 4-byte prefix.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Text;

namespace ManagedMD
{
    /// <summary>
    /// Holds the decoded attributes in blob order; the parser adds SecurityAttribute instances, and
    /// AttrSetToPermissionSet casts the entries back to that type.
    /// </summary>
    public class AttributeSet
    {
        public ArrayList Attributes;

        public AttributeSet()
        {
            Attributes = new ArrayList();
        }
    }

    public class AttributeSetParser
    {

        // This is just early prototype code to convert a CLR assembly's optional
        // declarative security permission set blob into the corresponding set of
        // attribute objects.

        static byte ByteArrayToByte(byte[] blob, ref int nPos)
        {
            return blob[nPos++];
        }

        /// <summary>
        /// Reads two bytes little-endian and advances nPos by 2; C# evaluates operands left to
        /// right, so the bytes 0x34 0x12 give 0x1234.
        /// </summary>
        static int ByteArrayToWord(byte[] blob, ref int nPos)
        {
            return (int)(blob[nPos++] + ((ushort)blob[nPos++] << 8));
        }

        /// <summary>
        /// Uses the same little-endian scheme over four bytes: 0x78 0x56 0x34 0x12 give 0x12345678.
        /// </summary>
        static uint ByteArrayToUInt(byte[] blob, ref int nPos)
        {
            return blob[nPos++] + ((uint)blob[nPos++] << 8) +
            ((uint)blob[nPos++] << 16) + ((uint)blob[nPos++] << 24);
        }

        /// <summary>
        /// The low 32 bits come first in the blob, so the second read is shifted into the high
        /// half.
        /// </summary>
        static ulong ByteArrayToUInt64(byte[] blob, ref int nPos)
        {
            ulong t = (ulong)ByteArrayToUInt(blob, ref nPos);
            t += ((ulong)ByteArrayToUInt(blob, ref nPos)) << 32;
            return t;
        }

        /// <summary>
        /// Decodes the compressed length prefix: the top bits of the first byte choose the width,
        /// and the remaining bits, read big-endian, form the value.
        /// </summary>
        static uint ByteArrayToLength(byte[] blob, ref int nPos)
        {
            byte len = blob[nPos];

            if ((len & 0x80) == 0)
            {
                // 0bbbbbbb
                // high bit is not set -- 1 byte length
                nPos += 1;
                return len & 0x7Fu;
            }
            if ((len & 0xC0) == 0x80)
            {
                // 10bblllllllllllll
                // next highest bit is not set -- 2 byte length
                nPos += 2;
                // For example, the bytes 0x81 0x02 give (0x01 << 8) | 0x02 = 258; nPos has already
                // moved past both bytes, hence the negative offsets.
                return ((len & 0x3Fu) << 8) | blob[nPos - 1];
            }
            if ((len & 0xE0) == 0xC0)
            {
                // 110bllllllllllllllllllllllllllllll
                // 4 byte length
                nPos += 4;
                // For example, 0xC0 0x00 0x01 0x00 gives 256 after four bytes are consumed.
                return ((len & 0x1Fu) << 24) | ((uint)blob[nPos - 3] << 16) |
                ((uint)blob[nPos - 2] << 8) | (uint)blob[nPos - 1];
            }

            // A first byte of the form 111xxxxx yields 0 without advancing nPos, so callers see an
            // empty string or a zero count.
            return 0;       // illegal length encoding
        }

        /// <summary>
        /// nSize counts bytes, not characters, and nPos moves by bytes, so multi-byte UTF-8
        /// characters keep later reads aligned.
        /// </summary>
        static string ByteArrayToString(byte[] blob, ref int nPos, uint nSize)
        {
            // serialized strings are UTF-8
            string s = Encoding.UTF8.GetString(blob, nPos, (int)nSize);
            nPos += (int)nSize;

            return s;
        }

        /// <summary>
        /// Maps a serialization type code to a boxed CLR value of the matching width and consumes
        /// exactly that many bytes; unknown codes print a message and return null without advancing
        /// nPos.
        /// </summary>
        static object ByteArrayToObject(byte bType, byte[] blob, ref int nPos)
        {
            uint len;
            switch (bType)
            {
                case ElementType.BOOLEAN:
                    return ByteArrayToByte(blob, ref nPos) != 0;

                case ElementType.CHAR:
                    return (char)ByteArrayToWord(blob, ref nPos);

                case ElementType.I1:
                    return (sbyte)ByteArrayToByte(blob, ref nPos);

                case ElementType.U1:
                    return ByteArrayToByte(blob, ref nPos);

                case ElementType.I2:
                    return (short)ByteArrayToWord(blob, ref nPos);

                case ElementType.U2:
                    return (ushort)ByteArrayToWord(blob, ref nPos);

                case ElementType.I4:
                    return (int)ByteArrayToUInt(blob, ref nPos);

                case ElementType.U4:
                    return ByteArrayToUInt(blob, ref nPos);

                case ElementType.I8:
                    return (long)ByteArrayToUInt64(blob, ref nPos);

                case ElementType.U8:
                    return ByteArrayToUInt64(blob, ref nPos);

                case ElementType.R4:
                    // Reinterprets the four raw bytes as an IEEE single; GetBytes and ToSingle use
                    // the same machine byte order, so the bit pattern is kept unchanged.
                    return BitConverter.ToSingle(BitConverter.GetBytes(ByteArrayToUInt(blob, ref nPos)), 0);

                case ElementType.R8:
                    // Reinterprets the 64 raw bits as a double instead of converting the integer's
                    // value.
                    return BitConverter.Int64BitsToDouble((long)ByteArrayToUInt64(blob, ref nPos));

                case ElementType.STRING:
                    // A lone 0xFF byte stands for a null string and is consumed; any other first
                    // byte starts a length prefix.
                    if (blob[nPos] == 0xFF)
                    {
                        nPos++;
                        return null;
                    }
                    else
                    {
                        len = ByteArrayToLength(blob, ref nPos);
                        return ByteArrayToString(blob, ref nPos, len);
                    }

                case 0x50:
                    // a type is written as its name
                    object oTypeName = ByteArrayToObject(ElementType.STRING, blob, ref nPos);
                    // Type.GetType returns null for a name it cannot resolve, so an unknown type
                    // name yields null.
                    return oTypeName == null ? null : System.Type.GetType((string)oTypeName);

                case 0x51:
                    // a boxed value is preceded by its own type
                    return ByteArrayToObject(ByteArrayToByte(blob, ref nPos), blob, ref nPos);

                default:
                    System.Console.WriteLine("Unsupported serialization type");
                    return null;
            }
        }

        /// <summary>
        /// An enum value is stored in the width of the enum's underlying type, which is found by
        /// loading the enum by name and asking for its TypeCode; the result is the raw integer, not
        /// an enum instance.
        /// </summary>
        static object ByteArrayToEnum(string sEnumType, byte[] blob, ref int nPos)
        {
            System.Type tEnum = System.Type.GetType(sEnumType);

            if (tEnum == null)
            {
                System.Console.WriteLine("Error getting enum type");
                return null;
            }

            switch (System.Type.GetTypeCode(tEnum))
            {
                case TypeCode.Byte:
                    return ByteArrayToByte(blob, ref nPos);

                case TypeCode.SByte:
                    return (sbyte)ByteArrayToByte(blob, ref nPos);

                case TypeCode.Char:
                    return (char)ByteArrayToByte(blob, ref nPos);

                case TypeCode.Int16:
                    return (short)ByteArrayToWord(blob, ref nPos);

                case TypeCode.UInt16:
                    return (ushort)ByteArrayToWord(blob, ref nPos);

                case TypeCode.Int32:
                    return (int)ByteArrayToUInt(blob, ref nPos);

                case TypeCode.UInt32:
                    return ByteArrayToUInt(blob, ref nPos);

                case TypeCode.Int64:
                    return (long)ByteArrayToUInt64(blob, ref nPos);

                case TypeCode.UInt64:
                    return ByteArrayToUInt64(blob, ref nPos);

                default:
                    System.Console.WriteLine("Unsupported enumeration type");
                    return null;
            }
        }

        /// <summary>
        /// Expects '.', then a compressed attribute count, then that many attributes back to back.
        /// A blob without the marker throws ArgumentException before anything else is read, and a
        /// count of zero gives an empty set.
        /// </summary>
        public static AttributeSet ParseAttributeSet(SecurityAction action, byte[] blob, Module m)
        {
            AttributeSet attrSet = new AttributeSet();

            int nPos = 0;
            if (blob[nPos] != '.')
            {
                throw new System.ArgumentException("blob does not represent an attribute set");
            }
            nPos++;     // .

            uint nCount = ByteArrayToLength(blob, ref nPos);

            for (uint i = 0; i < nCount; i++)
            {
                SecurityAttribute attr = ParseAttribute(action, blob, ref nPos, m);
                attrSet.Attributes.Add(attr);
            }

            return attrSet;
        }

        /// <summary>
        /// Each attribute is laid out as the type name's length and the name, then the byte size of
        /// the rest, then the argument count and the arguments.
        /// </summary>
        private static SecurityAttribute ParseAttribute(SecurityAction action, byte[] blob, ref int nPos, Module m)
        {
            uint len = ByteArrayToLength(blob, ref nPos);

            // get type name string and its byte size
            string sTypeName = ByteArrayToString(blob, ref nPos, len);

            // get total byte size of blob
            uint nBlobSize = ByteArrayToLength(blob, ref nPos);

            // get the number of named arguments
            int nStart = nPos;
            uint nArgs = ByteArrayToLength(blob, ref nPos);
            // nSize is the number of bytes the count prefix took (1, 2 or 4), which has to be
            // subtracted because nBlobSize includes it.
            int nSize = nPos - nStart;

            // for each named argument, get it's name and value
            int nFieldStart = nPos;
            // Jumps to the next attribute using the declared size, not the point where argument
            // parsing ends; for example, nBlobSize 20 with a 1-byte count moves nPos 19 bytes on.
            // MakeAttributeInstance works on its own copy of the position, so its reads do not
            // move this one.
            nPos += (int)(nBlobSize - nSize);

            return MakeAttributeInstance(action, sTypeName, blob, nFieldStart, (int)nArgs);
        }

        /// <summary>
        /// Resolves an assembly-qualified name, falling back to loading the assembly file: for
        /// "A.B, Lib, Culture=neutral" the class part is "A.B" and Assembly.LoadFrom is tried on
        /// "Lib.dll". Load failures are swallowed. A class missing from a loaded assembly throws,
        /// and if nothing resolves, the final Type.GetType call throws, so the method returns a
        /// type or throws.
        /// </summary>
        public static System.Type HackLoadRuntimeType(string sTypeName)
        {
            System.Type t = System.Type.GetType(sTypeName, false);
            if (t == null)
            {
                int nCommaPos = sTypeName.IndexOf(',');
                if (nCommaPos >= 0)
                {
                    string sClassName = sTypeName.Substring(0, nCommaPos);
                    int nAssyEnd = -1;
                    if (sTypeName.Length > (nCommaPos + 1))
                    {
                        // The assembly name ends at the next comma, or at the end of the string
                        // when no further qualifiers follow.
                        nAssyEnd = sTypeName.IndexOf(',', nCommaPos + 1);
                    }
                    if (nAssyEnd < 0)
                    {
                        nAssyEnd = sTypeName.Length;
                    }
                    int i = nCommaPos + 1;
                    // Skips the spaces after the first comma, so " Lib" becomes "Lib".
                    while (i < sTypeName.Length && sTypeName[i] == ' ')
                        i++;
                    if (i < sTypeName.Length)
                    {
                        string sAssyName = sTypeName.Substring(i, nAssyEnd - i) + ".dll";
                        System.Reflection.Assembly assy = null;
                        try
                        {
                            assy = System.Reflection.Assembly.LoadFrom(sAssyName);
                        }
                        catch (Exception)
                        {
                        }
                        if (assy != null)
                        {
                            t = assy.GetType(sClassName, true);
                        }
                    }
                }
                if (t == null)
                {
                    t = System.Type.GetType(sTypeName, true);
                }
            }
            return t;
        }

        /// <summary>
        /// Builds the attribute through its public constructor that takes the SecurityAction, then
        /// walks nCount named arguments starting at nStart. Each argument is a kind byte (0x54
        /// marks a property, anything else a field), a type byte, an enum type name only when the
        /// type byte is 0x55, the member name, and then the value.
        /// </summary>
        private static SecurityAttribute MakeAttributeInstance(SecurityAction action, string sTypeName, byte[] blob, int nStart, int nCount)
        {
            // allocate the security attribute
            object[] oActionConstructorArg = new object[] { action };

            System.Type t = HackLoadRuntimeType(sTypeName);  // adhoc method

            if (t == null)
            {
                throw new System.Exception("couldn't find the type " + sTypeName);
            }

            SecurityAttribute attr = (SecurityAttribute)System.Activator.CreateInstance(t,
                BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null,
                oActionConstructorArg, null);
            if (attr == null)
            {
                throw new System.Exception("couldn't create an instance of " + sTypeName);
            }

            //
            // For each field, parse its byte-encoded form
            //

            int nPos = nStart;
            // Holds the latest enum type name; it is read only when the current argument's type
            // byte is 0x55, which also sets it.
            string sEnumType = "";

            bool bProperty;
            byte bType;
            uint nEnumNameLength;
            uint nPropNameLength;

            for (int i = 0; i < nCount; i++)
            {

                // get 1 byte description of whether this is a property or field
                bProperty = blob[nPos] == 0x54;
                nPos++;

                // get 1 byte type
                bType = blob[nPos];
                nPos++;

                if (bType == 0x55)
                {
                    nEnumNameLength = ByteArrayToLength(blob, ref nPos);
                    sEnumType = ByteArrayToString(blob, ref nPos, nEnumNameLength);
                }

                // get length of field/property name
                nPropNameLength = ByteArrayToLength(blob, ref nPos);

                // get field/property
                string sPropName = ByteArrayToString(blob, ref nPos, nPropNameLength);

                if (bProperty)
                {
                    // The setters read the value and advance nPos, so the next iteration starts at
                    // the following argument.
                    SetProperty(attr, sPropName, sEnumType, bType, blob, ref nPos);
                }
                else
                {
                    SetField(attr, sPropName, sEnumType, bType, blob, ref nPos);
                }
            }
            return attr;
        }

        /// <summary>
        /// Looks up public fields by exact name; when the field is missing, a message is printed
        /// after its value has been consumed, and parsing of later arguments goes on.
        /// </summary>
        private static void SetField(SecurityAttribute attr,
        string sName, string sEnumType, byte bType, byte[] blob, ref int nPos)
        {
            System.Type t = attr.GetType();
            FieldInfo fi = t.GetField(sName);

            // read the value first, so that the arguments after it are read from the right place
            object oValue;

            if (bType == 0x55)
            {
                oValue = ByteArrayToEnum(sEnumType, blob, ref nPos);
            }
            else
            {
                oValue = ByteArrayToObject(bType, blob, ref nPos);
            }

            if (fi == null)
            {
                System.Console.WriteLine("Error, couldn't find a field named '" + sName + "' on type '" + t + "'");
                return;
            }

            // set the field's value
            fi.SetValue(attr, oValue);
        }

        /// <summary>
        /// Applies the same lookup-and-skip steps as SetField, but for public properties; the value
        /// is assigned through the public set accessor that GetSetMethod returns.
        /// </summary>
        private static void SetProperty(SecurityAttribute attr,
        string sName, string sEnumType, byte bType, byte[] blob, ref int nPos)
        {
            System.Type t = attr.GetType();
            PropertyInfo pi = t.GetProperty(sName);
            object[] oArg = new object[1];

            // read the value first, so that the arguments after it are read from the right place
            if (bType == 0x55)
            {
                oArg[0] = ByteArrayToEnum(sEnumType, blob, ref nPos);
            }
            else
            {
                oArg[0] = ByteArrayToObject(bType, blob, ref nPos);
            }

            if (pi == null)
            {
                System.Console.WriteLine("Error, couldn't find a property named '" + sName + "' on type '" + t + "'");
                return;
            }

            // set the properties value
            MethodInfo mi = pi.GetSetMethod();

            mi.Invoke(attr, oArg);
        }

        /// <summary>
        /// Starts from an empty permission set; a PermissionSetAttribute contributes a whole set
        /// merged by Union, and any other attribute adds its single permission through
        /// AddPermission.
        /// </summary>
        public static PermissionSet AttrSetToPermissionSet(AttributeSet attrSet, Module m, SecurityAction action)
        {
            PermissionSet ps = new PermissionSet(PermissionState.None);

            for (int i = 0; i < attrSet.Attributes.Count; i++)
            {
                SecurityAttribute attr = (SecurityAttribute)attrSet.Attributes[i];

                if (attr is PermissionSetAttribute)
                {
                    ps = (PermissionSet)ps.Union(((PermissionSetAttribute)attr).CreatePermissionSet());
                }
                else
                {
                    ps.AddPermission(attr.CreatePermission());
                }
            }

            return ps;
        }
    };
}
