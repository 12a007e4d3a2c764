using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Xml.Serialization;

namespace SharedAddin.VersionCompatibilityService;
[GeneratedCode("System.ServiceModel", "3.0.0.0")]
[ServiceContract(Namespace = "mailexpress.caldavel.com", ConfigurationName = "VersionCompatibilityService.VersionCompatibilityService")]
public interface VersionCompatibilityService
{
    [OperationContract(Action = "", ReplyAction = "*")]
    [XmlSerializerFormat]
    [return: MessageParameter(Name = "return")]
    checkVersionResponse checkVersion(checkVersion request);
}
