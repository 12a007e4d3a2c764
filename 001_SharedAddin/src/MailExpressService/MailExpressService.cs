using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Xml.Serialization;

namespace SharedAddin.MailExpressService;
[GeneratedCode("System.ServiceModel", "3.0.0.0")]
[ServiceContract(Namespace = "mailexpress.caldavel.com", ConfigurationName = "MailExpressService.MailExpressService")]
public interface MailExpressService
{
    [OperationContract(Action = "", ReplyAction = "*")]
    [XmlSerializerFormat]
    uploadFileStatusResponse uploadFileStatus(uploadFileStatus request);

    [OperationContract(Action = "", ReplyAction = "*")]
    [XmlSerializerFormat]
    uploadPackageCompleteResponse uploadPackageComplete(uploadPackageComplete request);

    [OperationContract(Action = "", ReplyAction = "*")]
    [XmlSerializerFormat]
    uploadAbortPackageResponse uploadAbortPackage(uploadAbortPackage request);

    [OperationContract(Action = "", ReplyAction = "*")]
    [XmlSerializerFormat]
    uploadFileSegmentResponse uploadFileSegment(uploadFileSegment request);

    [OperationContract(Action = "", ReplyAction = "*")]
    [XmlSerializerFormat]
    uploadFileCompleteResponse uploadFileComplete(uploadFileComplete request);

    [OperationContract(Action = "", ReplyAction = "*")]
    [XmlSerializerFormat]
    disconnectResponse disconnect(disconnect request);

    [OperationContract(Action = "", ReplyAction = "*")]
    [XmlSerializerFormat]
    connectResponse connect(connect request);

    [OperationContract(Action = "", ReplyAction = "*")]
    [XmlSerializerFormat]
    uploadCreatePackageResponse uploadCreatePackage(uploadCreatePackage request);

    [OperationContract(Action = "", ReplyAction = "*")]
    [XmlSerializerFormat]
    getPolicyResponse getPolicy(getPolicy request);
}
