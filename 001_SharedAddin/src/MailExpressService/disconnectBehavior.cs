using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace SharedAddin.MailExpressService;
[Serializable]
[GeneratedCode("System.Xml", "2.0.50727.5485")]
[XmlType(Namespace = "mailexpress.caldavel.com")]
public enum disconnectBehavior
{
    Queue,
    Send,
    Unset
}
