using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using Dralevio.Configuration;
using Dralevio.Configuration.ReaderWriter;

namespace Dralevio.Longinus.Client.Watchdog;

/// <summary>
/// A rule specifies a logical condition based on which to perform an action.
/// <para>
/// An assigned action, will be executed when a rule is evaluated as true.
/// </para>
/// </summary>
[ConfigurationElement]
public class k_RuleConfiguration : IXmlSerializable
{
  #region Properties (8)

  /// <summary>
  /// A list of the actions, it will be performed when a rule evaluates to false.
  /// </summary>
  [ConfigurationProperty("FailureActions")]
  [ConfigurationList("Action")]
  public List<k_ActionConfiguration> FailureActions { get; set; }

  /// <summary>
  /// An application name, it will be used only for evaluation purpose.
  /// </summary>
  [ConfigurationProperty("ApplicationName")]
  public string ApplicationName { get; set; }

  /// <summary>
  /// A rule evaluation frequency.
  /// </summary>
  [ConfigurationProperty("IntervalInMs", IsRequired = true)]
  public int IntervalInMs { get; set; }

  /// <summary>
  /// A list of the actions, it will be performed once before a rule evaluation.
  /// </summary>
  [ConfigurationProperty("PreparationActions")]
  [ConfigurationList("Action")]
  public List<k_ActionConfiguration> PreparationActions { get; set; }

  /// <summary>
  /// A list of the actions, it will be performed when a rule evaluates to true.
  /// </summary>
  [ConfigurationProperty("SuccessActions")]
  [ConfigurationList("Action")]
  public List<k_ActionConfiguration> SuccessActions { get; set; }

  /// <summary>
  /// Indicates whether the session messages should be sent.
  /// </summary>
  [ConfigurationProperty("SendSessionCommands")]
  public bool SendSessionCommands { get; set; }

  /// <summary>
  /// An alias/name of the rule configuration.
  /// </summary>
  [ConfigurationProperty("Name")]
  public string Name { get; set; }

  /// <summary>
  /// A list of the actions, it will be performed at an interval specified
  /// in the IntervalInMs property, during each Rule's evaluation.
  /// </summary>
  [ConfigurationProperty("TestActions")]
  [ConfigurationList("Action")]
  public List<k_ActionConfiguration> TestActions { get; set; }

  #endregion Properties

  #region Methods (3)


  /// <returns>The XML schema that describes the XML representation of the object that is produced by the 
  /// System.Xml.Serialization.IXmlSerializable.WriteXml(System.Xml.XmlWriter) method and consumed by the System.Xml.Serialization.IXmlSerializable.ReadXml(System.Xml.XmlReader) method.</returns>
  public XmlSchema GetSchema()
  {
    // We don't need it for now
    return null;
  }

  /// <summary>
  /// This method is invoked by XmlSerializer.Deserialize().
  /// Reads the contents of the element into this instance.
  /// </summary>
  /// <param name="ak_Reader">:XmlReader to be supplied by the framework. reader.ReadOuterXml() would have given the entire xml.
  /// XmlReader is positioned at the root element of the file,therefore read should not be advanced in this methodand before parsing.
  /// The framework advances the read operation on the reader.</param>
  /// <remarks>
  /// The IXmlSerializable.ReadXml method can make no assumptions about what state the stream is in when it is called.
  /// Likewise, it must leave the stream in a well-formed state (positioned  on the end tag of the object that it is serializing) when it returns.
  /// Otherwise, you will throw an invalid operation exception.
  /// 
  /// See more here: http://msdn.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.readxml.aspx
  /// </remarks>
  public void ReadXml(XmlReader ak_Reader)
  {
    XmlReader lk_Reader = ak_Reader;
    IConfigurationElementReader lk_ConfigurationReader = new k_XmlElementReader(lk_Reader);
    k_ConfigurationElementProcessor lk_EntryProcessor = new k_ConfigurationElementProcessor(GetType(), null);

    lk_EntryProcessor.Read(this, lk_ConfigurationReader);
  }


  /// <summary>
  /// This method is invoked by XmlSerializer.Serialize().
  /// Writes the contents of this instance into the element.
  /// </summary>
  /// <param name="ak_Writer">: The XmlWriter stream to which the object is serialized.</param>
  /// <remarks>
  /// The IXmlSerializable.WriteXml method can make no assumptions about what state the stream is in when it is called.
  /// Likewise, it must leave the stream in a well-formed state 
  /// (positioned  on the end tag of the object that it is serializing) when it returns.
  /// Otherwise, you will throw an invalid operation exception.
  /// 
  /// See more here: http://msdn.microsoft.com/en-us/library/system.xml.serialization.ixmlserializable.readxml.aspx
  /// </remarks>
  public void WriteXml(XmlWriter ak_Writer)
  {
    k_ConfigurationElementProcessor lk_EntryProcessor = new k_ConfigurationElementProcessor(GetType(), null);
    k_XmlElementWriter lk_Writer = new k_XmlElementWriter(ak_Writer);

    lk_EntryProcessor.Write(this, lk_Writer);
  }

  #endregion Methods
}
