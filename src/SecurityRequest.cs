/*
 * Pairs a security action with the XML text of its permission set; ToString shows the action name
 * and the XML on separate lines.
 */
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
            return "Action: " + System.Enum.GetName(typeof(SecurityAction), Action) + System.Environment.NewLine
                + "PermSet: " + System.Environment.NewLine + PermissionSetXml;
        }
    }
}
