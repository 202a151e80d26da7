using LORREDOR.TypeDefinitions.Folder;
using System.Xml.Serialization;

public class VO_Reference_Tester : VO_Reference
{
    
}
