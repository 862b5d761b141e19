using System;
using System.Xml.Serialization;
using Dralevio.Common.Components;
using Dralevio.Common.Text.Writer;

namespace Dralevio.Common.Text {
  [ComponentConfigurationType(typeof(k_StringTableComponent.k_StringTableArguments))]
  public class k_StringTableComponent : k_Component<k_StringTableComponent.k_StringTableArguments>, ITimeFormatter {

    public class WriterArguments {
      /// <summary>
      /// Writer type.
      /// </summary>
      [XmlAttribute] public string Type;
      /// <summary>
      /// Optional parameter passed to the <see cref="IStringTableWriter"/> 
      /// constructor.
      /// </summary>
      [XmlAttribute] public string Parameter;
    }

    [XmlRoot("Arguments", Namespace = "http://schemas.dralevio.com/Pcf/LoaderConfig/2006")]
    public class k_StringTableArguments {
      /// <summary>
      /// String table type.
      /// </summary>
      [XmlElement] public string Type;
      /// <summary>
      /// A flag indicating whether the table should be editable or not.
      /// </summary>
      [XmlElement] public bool Editable;
      /// <summary>
      /// String loaders to instantiate and add to the table.
      /// </summary>
      [XmlArray("Loaders"), XmlArrayItem("Loader")] 
      public r_LoaderArguments[] Loaders;
      /// <summary>
      /// Optional table writer arguments.
      /// </summary>
      [XmlElement] public WriterArguments Writer;
      /// <summary>
      /// Optional time formater arguments,
      /// </summary>
      [XmlElement] public k_TimeFormatterArguments TimeFormatter;
    }

    public struct r_LoaderArguments {
      /// <summary>
      /// Loader type.
      /// </summary>
      [XmlAttribute] public string Type;
      /// <summary>
      /// Optional parameter passed to the <see cref="IStringLoader"/> 
      /// constructor.
      /// </summary>
      [XmlAttribute] public string Parameter;
    }

    private IStringDictionary     mk_StringDictionary;
    private ITimeFormatter        mk_TimeFormatter;
    public override void Initialize(IServiceLocator ak_SvLocator, object ak_Arguments) {
      // We can either be configured from the XML file or via a simple constructor
      // and setters. 

      if (ak_Arguments == null) {
        return;
      }

      // Load the component settings.

      base.Initialize(ak_SvLocator, ak_Arguments);
      mk_TimeFormatter = null;

      if (mk_Settings.TimeFormatter != null) {
        TryRegister<ITimeFormatter>(this);
      }

      // Create the string table instance.

      if (mk_Settings.Type == null) {
        mk_StringDictionary = new k_StringTable();
      } else {
        mk_StringDictionary = (IStringDictionary) Activator.CreateInstance(Type.GetType(mk_Settings.Type, true));
      }

      // Register the IStringTable interface

      TryRegister<IStringTable>((IStringTable) mk_StringDictionary);

      // If the table is editable also register the IStringDictionary interface.

      if (mk_Settings.Editable) {
        TryRegister<IStringDictionary>(mk_StringDictionary);
      }

      // Register a string table factory for run-time string table instantiation.

      TryRegister<IStringTableFactory>(new k_StringTableFactory());

      // If there is a string table writer, instantiate it and register it.

      if (mk_Settings.Writer != null) {
        var lk_WriterType = Type.GetType(mk_Settings.Writer.Type, true);

        IStringTableWriter lk_Writer;

        if (mk_Settings.Writer.Parameter == null) {
          lk_Writer = (IStringTableWriter) Activator.CreateInstance(lk_WriterType);
        } else {
          lk_Writer = (IStringTableWriter) Activator.CreateInstance(lk_WriterType, mk_Settings.Writer.Parameter);
        }

        TryRegister<IStringTableWriter>(lk_Writer);
      }

      // Instantiate all loaders and add them to the table.

      foreach (var lk_LoaderArgs in mk_Settings.Loaders ?? new r_LoaderArguments[0]) {
        var lk_LoaderType = Type.GetType(lk_LoaderArgs.Type, true);


        IStringLoader lk_Loader;

        if (lk_LoaderArgs.Parameter == null) {
          lk_Loader = (IStringLoader) Activator.CreateInstance(lk_LoaderType);
        } else {
          lk_Loader = (IStringLoader) Activator.CreateInstance(lk_LoaderType, lk_LoaderArgs.Parameter);
        }

        mk_StringDictionary.AddLoader(lk_Loader);
      }

      // If a macro map has been registered, initialize the dynamic macros.

      if (ak_SvLocator.TryFind(out IStringMacroMap lk_MacroMap)) {
        mk_StringDictionary.MacroMap = lk_MacroMap;
        lk_MacroMap.AddDynamicMapping("String", new k_StringTableMacroResolver(mk_StringDictionary));
      }
    }

    public override void Dispose() {
      UnregisterServices(false);

      mk_TimeFormatter  = null;
      mk_Settings       = null;
      mk_SvLocator      = null;
    }

    private ITimeFormatter TimeFormatter {
      get {
        if (mk_TimeFormatter == null && mk_Settings?.TimeFormatter != null) {
          var lk_FormatterSettings = mk_Settings.TimeFormatter;

          mk_TimeFormatter = new k_TimeFormatter((IStringTable) mk_StringDictionary, lk_FormatterSettings.NegativeId, lk_FormatterSettings.F1DaysId, lk_FormatterSettings.F1HoursId, lk_FormatterSettings.F1MinutesId, lk_FormatterSettings.F1SecondsId, lk_FormatterSettings.F1DaysShortId, 
            lk_FormatterSettings.F1HrsShortId,  lk_FormatterSettings.F1MinShortId,  lk_FormatterSettings.F1SecShortId,  lk_FormatterSettings.F2DHId,  lk_FormatterSettings.F2HMId,  lk_FormatterSettings.F2MId,  lk_FormatterSettings.F2SId,  lk_FormatterSettings.F2DaysHrsShortId,  lk_FormatterSettings.F2HrsMinShortId,  lk_FormatterSettings.F2MinShortId,  
            lk_FormatterSettings.F2SecShortId,  lk_FormatterSettings.F2DaysHoursId,  lk_FormatterSettings.F2HoursMinutesId,  lk_FormatterSettings.F2MinutesId,  lk_FormatterSettings.F2SecondsId,  lk_FormatterSettings.DhmDHMId,  lk_FormatterSettings.DhmHMId,  lk_FormatterSettings.DhmMId,  lk_FormatterSettings.DhmsDHMSId,  
            lk_FormatterSettings.DhmsHMSId,  lk_FormatterSettings.DhmsMSId,  lk_FormatterSettings.DhmsSId,  lk_FormatterSettings.DaysHoursMinId,  lk_FormatterSettings.HoursMinId,  lk_FormatterSettings.MinSecId,  lk_FormatterSettings.SecId);
        }

        return mk_TimeFormatter;
      }
    }

    string ITimeFormatter.Format1DayHourMinuteSecond(TimeSpan ak_Interval) {
      return TimeFormatter.Format1DayHourMinuteSecond(ak_Interval);
    }

    string ITimeFormatter.Format1DayHourMinSec(TimeSpan ak_Interval) {
      return TimeFormatter.Format1DayHourMinSec(ak_Interval);
    }

    string ITimeFormatter.Format2DHMS(TimeSpan ak_Interval) {
      return TimeFormatter.Format2DHMS(ak_Interval);
    }

    string ITimeFormatter.Format2DaysHrsMinSec(TimeSpan ak_Interval) {
      return TimeFormatter.Format2DaysHrsMinSec(ak_Interval);
    }

    string ITimeFormatter.Format2DayHourMinuteSecond(TimeSpan ak_Interval) {
      return TimeFormatter.Format2DayHourMinuteSecond(ak_Interval);
    }

    string ITimeFormatter.FormatDHM(TimeSpan ak_Interval) {
      return TimeFormatter.FormatDHM(ak_Interval);
    }

    string ITimeFormatter.FormatDHMS(TimeSpan ak_Interval) {
      return TimeFormatter.FormatDHMS(ak_Interval);
    }

    string ITimeFormatter.FormatDayHourMinSec(TimeSpan ak_Interval) {
      return TimeFormatter.FormatDayHourMinSec(ak_Interval);
    }
  }
}
