using System.Security.Permissions;

namespace ManagedMD
{
    public class SecurityRequest
    {
        public readonly SecurityAction Action;
        public readonly string         PermissionSetXml;

        public SecurityRequest(SecurityAction action, string xml)
        {
            Action = action;
            PermissionSetXml = xml;
        }

        public override string ToString()
        {
            string[] buf = new string[6];
            buf[0] = "Action: ";
            buf[1] = System.Enum.GetName(typeof(SecurityAction), Action);
            buf[2] = System.Environment.NewLine;
            buf[3] = "PermSet: ";
            buf[4] = System.Environment.NewLine;
            buf[5] = PermissionSetXml;

            return string.Concat(buf);
        }
    }
}
