using System;

namespace Dralevio.Common.Text
{
  public class k_TimeFormatter : ITimeFormatter
  {
   private readonly Int32? mi_NegativeFormat;
   private readonly Int32? mi_F1Days;
   private readonly Int32? mi_F1Hours;
   private readonly Int32? mi_F1Minutes;
   private readonly Int32? mi_F1Seconds;
   private readonly Int32? mi_F1DaysShort;
   private readonly Int32? mi_F1HrsShort;
   private readonly Int32? mi_F1MinShort;
   private readonly Int32? mi_F1SecShort;
   private readonly Int32? mi_F2DH;
   private readonly Int32? mi_F2HM;
   private readonly Int32? mi_F2M;
   private readonly Int32? mi_F2S;
   private readonly Int32? mi_F2DaysHrsShort;
   private readonly Int32? mi_F2HrsMinShort;
   private readonly Int32? mi_F2MinShort;
   private readonly Int32? mi_F2SecShort;
   private readonly Int32? mi_F2DaysHours;
   private readonly Int32? mi_F2HoursMinutes;
   private readonly Int32? mi_F2Minutes;
   private readonly Int32? mi_F2Seconds;
   private readonly Int32? mi_DhmDHM;
   private readonly Int32? mi_DhmHM;
   private readonly Int32? mi_DhmM;
   private readonly Int32? mi_DhmsDHMS;
   private readonly Int32? mi_DhmsHMS;
   private readonly Int32? mi_DhmsMS;
   private readonly Int32? mi_DhmsS;
   private readonly Int32? mi_DaysHoursMin;
   private readonly Int32? mi_HoursMin;
   private readonly Int32? mi_MinSec;
   private readonly Int32? mi_Sec;
  
  
   private readonly IStringTable mk_StringTable;
   private void Load(ref Int32? ai_DstId, Int32? ai_SrcId)
     {
            
            ai_DstId = ai_SrcId;
       
     }
     private  void Load(ref String as_Text, String as_SrcText)
       {
         if (!String.IsNullOrEmpty(as_SrcText))
         {
          as_Text = as_SrcText;
              
           
         }       
       }
   
  private String GetString(Int32? ai_StringIdx, String as_DefaultString)
    {
     
     String ls_Text;
      
     return(ai_StringIdx != null &&
             mk_StringTable != null &&
             mk_StringTable.TryLoad(ai_StringIdx.Value, out ls_Text)) ? 
               ls_Text: 
               as_DefaultString;
      
    }
  /// <summary>
  /// Negative Time Format    Default: -{0}
  /// </summary>
  private String NegativeFormat
  {
 
    get
    {

	    return GetString(mi_NegativeFormat,ms_NegativeFormat);

    }
  }
  /// <summary>
  /// F1 - One-Unit format     Default: {0} days
  /// </summary>
  private String F1Days
  {
    get
    {
    	 return GetString(mi_F1Days, ms_F1Days);
    	
    	 
    }	 
   }
  /// <summary>
  /// F1 - One-Unit format     Default: {0} hours
  /// </summary>
  private String F1Hours
  {
      get
      {
   	   return GetString(mi_F1Hours, ms_F1Hours);
   	
      	
      }	    
   }
  /// <summary>
  /// F1 - One-Unit format     Default: {0} minutes
  /// </summary>
  private String F1Minutes
  {
    get
    {
    	 return GetString(mi_F1Minutes, ms_F1Minutes);
    	
    	 
    }	 
   }
  /// <summary>
  /// F1 - One-Unit format     Default: {0} seconds
  /// </summary>
  private String F1Seconds
  {
    get
    {
    	 return GetString(mi_F1Seconds, ms_F1Seconds);
    	 
    }	 
   }
  /// <summary>
  /// F1 - One-Unit format     Default: {0} days
  /// </summary>
  private String F1DaysShort
  {
    get
    {
    	 return GetString(mi_F1DaysShort, ms_F1DaysShort);
    	
    	 
    }	 
   }
  /// <summary>
  /// F1 - One-Unit format     Default: {0} hrs
  /// </summary>
   private String F1HrsShort
   {
    get
    {
    	 return GetString(mi_F1HrsShort, ms_F1HrsShort);
    	
    	 
    }	 
   }
  /// <summary>
  /// F1 - One-Unit format     Default: {0} min
  /// </summary>
  private String F1MinShort
  {
    get
    {
    	 return GetString(mi_F1MinShort, ms_F1MinShort);
    	
    	 
    }	 
   }
  /// <summary>
  /// F1 - One-Unit format     Default: {0} sec
  /// </summary>
   private String F1SecShort
   {
    get
    {
    	 return GetString(mi_F1SecShort, ms_F1SecShort);
    	 
    	 
    }	 
   }
   /// <summary>
  /// F2 - Two-Unit format     Default: {0}d {1}h
  /// </summary>
  private String F2DH
   {
    get
    {
    	 return GetString(mi_F2DH, ms_F2DH);
    	 
    	 
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0}h {1}m
  /// </summary>
   private String F2HM
   {
    get
    {
    	 return GetString(mi_F2HM, ms_F2HM);
    
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0}m
  /// </summary>
  private String F2M
   {
    get
    {
    	 return GetString(mi_F2M, ms_F2M);
    	 
    	 
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0}s
  /// </summary>
  private String F2S
   {
    get
    {
    	 return GetString(mi_F2S, ms_F2S);
    	 
    	 
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} days {1} hrs
  /// </summary>
   private String F2DaysHrsShort
   {
    get
    {
    	 return GetString(mi_F2DaysHrsShort, ms_F2DaysHrsShort);
    	
    	 
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} hrs {1} min
  /// </summary>
   private String F2HrsMinShort
   {
    get
    {
    	 return GetString(mi_F2HrsMinShort, ms_F2HrsMinShort);
    	 
    	 
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} min
  /// </summary>
   private String F2MinShort
   {
    get
    {
    	 return GetString(mi_F2MinShort,ms_F2MinShort);
    	
    	 
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} sec
  /// </summary>
   private String F2SecShort
   {
    get
    {
    	 return GetString(mi_F2SecShort, ms_F2SecShort);
    	 
    	 
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} days {1} hours
  /// </summary>
   private String F2DaysHours
   {
    get
    {
    	 return GetString(mi_F2DaysHours, ms_F2DaysHours);
    	 
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} hours {1} minutes
  /// </summary>
   private String F2HoursMinutes
   {
    get
    {
    	 return GetString(mi_F2HoursMinutes, ms_F2HoursMinutes);
    	
    	 
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} minutes
  /// </summary>
   private String F2Minutes
   {
    get
    {
    	 return GetString(mi_F2Minutes, ms_F2Minutes);
    	 
     
    }	 
   }
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} seconds
  /// </summary>
   private String F2Seconds
   {
       get
      {
    	 return GetString(mi_F2Seconds,ms_F2Seconds);
    	 
    	 
    }	 
   }
   /// <summary>
  /// Dhm - Day, Hour, Minute Format     Default {0}d {1}h {2}m
  /// </summary>
  private String DhmDHM
  { 
    get
    {
    	 return GetString(mi_DhmDHM, ms_DhmDHM);
    	 
    	 
    }	 
   }
  /// <summary>
  /// Dhm - Day, Hour, Minute Format     Default {0}h {1}m 
  /// </summary>
  private String DhmHM
  { 
    get
    {
    	 return GetString(mi_DhmHM, ms_DhmHM);
    
    }	 
   }
  /// <summary>
  /// Dhm - Day, Hour, Minute Format     Default: {0}m
  /// </summary>
  private String DhmM
  { 
   get
   {
    	 return GetString(mi_DhmM, ms_DhmM);
    	 
     
    }	 
   }
  /// <summary>
  /// Dhms - Day, Hour, Minute, Second Format     Default {0}d {1}h {2}m {3}s
  /// </summary>
  private String DhmsDHMS
  { 
   get
   {
    	 return GetString(mi_DhmsDHMS,ms_DhmsDHMS);
    	 
    	 
    }	 
   }
  /// <summary>
  /// Dhms - Day, Hour, Minute, Second Format     Default {0}h {1}m {2}s
  /// </summary>
  private String DhmsHMS
  { 
    get
    {
    	 return GetString(mi_DhmsHMS, ms_DhmsHMS);
    	 
    	 
    }	 
   }
  /// <summary>
  /// Dhms - Day, Hour, Minute, Second Format     Default: {0}m {1}s 
  /// </summary>
  private String DhmsMS
  { 
    get
   {
    	 return GetString(mi_DhmsMS,ms_DhmsMS);
    	
    	 
    }	 
   }
  /// <summary>
  /// Dhms - Day, Hour, Minute, Second Format     Default: {0}s
  /// </summary>
   private String DhmsS
   {
    get
    {
    	 return GetString(mi_DhmsS, ms_DhmsS);
    	 
    	 
    }	 
   }
  /// <summary>
  /// Days, Hours, Min, Sec Format    Default: {0} days {1} hours {2} min
  /// </summary>
   private String DaysHoursMin
   {
    get
    {
    	 return GetString(mi_DaysHoursMin, ms_DaysHoursMin);
    	
    	 
    }	 
   }
  /// <summary>
  /// Days, Hours, Min, Sec Format    Default: {0} hours {1} min
  /// </summary>
   private String HoursMin
   {
    get
    {
    	 return GetString(mi_HoursMin, ms_HoursMin);
    	
    	 
    }	 
   }
  /// <summary>
  /// Days, Hours, Min, Sec Format    Default: {0} min {1} sec
  /// </summary>
   private String MinSec
   {
    get
    {
    	 return GetString(mi_MinSec, ms_MinSec);
    	
    	 
    }	 
   }
  /// <summary>
  /// Days, Hours, Min, Sec Format    Default: {0} sec
  /// </summary>
   private String Sec
   {
    get
    {
    	 return GetString(mi_Sec, ms_Sec);
    
    	 
    }	 
   }
  /// <summary>
  /// Negative Time Format    Default: -{0}
  /// </summary>
      
      private readonly String ms_NegativeFormat = "-{0}";
  /// <summary>
  /// F1 - One-Unit format     Default: {0} days
  /// </summary>
   private readonly String ms_F1Days = "{0} days";
   
  /// <summary>
  /// F1 - One-Unit format     Default: {0} hours
  /// </summary>
  
   private readonly String ms_F1Hours = "{0} hours";
   
  /// <summary>
  /// F1 - One-Unit format     Default: {0} minutes
  /// </summary>
   private readonly String ms_F1Minutes = "{0} minutes";
   
  /// <summary>
  /// F1 - One-Unit format     Default: {0} seconds
  /// </summary>
   private readonly String ms_F1Seconds = "{0} seconds";
   
  /// <summary>
  /// F1 - One-Unit format     Default: {0} days
  /// </summary>
   private readonly String ms_F1DaysShort = "{0} days";
   
  /// <summary>
  /// F1 - One-Unit format     Default: {0} hrs
  /// </summary>
   private readonly String ms_F1HrsShort = "{0} hrs";
   
  /// <summary>
  /// F1 - One-Unit format     Default: {0} min
  /// </summary>
   private readonly String ms_F1MinShort = "{0} min";
   
  /// <summary>
  /// F1 - One-Unit format     Default: {0} sec
  /// </summary>
   private readonly String ms_F1SecShort = "{0} sec";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0}d {1}h
  /// </summary>
   private readonly String ms_F2DH = "{0}d {1}h";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0}h {1}m
  /// </summary>
   private readonly String ms_F2HM = "{0}h {1}m";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0}m
  /// </summary>
   private readonly String ms_F2M = "{0}m";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0}s
  /// </summary>
   private readonly String ms_F2S = "{0}s";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} days {1} hrs
  /// </summary>
   private readonly String ms_F2DaysHrsShort = "{0} days {1} hrs";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} hrs {1} min
  /// </summary>
   private readonly String ms_F2HrsMinShort = "{0} hrs {1} min";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} min
  /// </summary>
   private readonly String ms_F2MinShort = "{0} min";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} sec
  /// </summary>
   private readonly String ms_F2SecShort = "{0} sec";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} days {1} hours
  /// </summary>
   private readonly String ms_F2DaysHours = "{0} days {1} hours";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} hours {1} minutes
  /// </summary>
   private readonly String ms_F2HoursMinutes = "{0} hours {1} minutes";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} minutes
  /// </summary>
   private readonly String ms_F2Minutes = "{0} minutes";
   
  /// <summary>
  /// F2 - Two-Unit format     Default: {0} seconds
  /// </summary>
   private readonly String ms_F2Seconds = "{0} seconds";
   /// <summary>
  /// Dhm - Day, Hour, Minute Format     Default: {0}d {1}h {2}m
  /// </summary>
   private readonly String ms_DhmDHM = "{0}d {1}h {2}m";
  /// <summary>
  /// Dhm - Day, Hour, Minute Format     Default: {0}h {1}m 
  /// </summary>
  private readonly String ms_DhmHM = "{0}h {1}m";
  /// <summary>
  /// Dhm - Day, Hour, Minute Format     Default: {0}m
  /// </summary>
  private readonly String ms_DhmM = "{0}m";
  /// <summary>
  /// Dhms - Day, Hour, Minute, Second Format     Default: {0}d {1}h {2}m {3}s
  /// </summary>
  private readonly String ms_DhmsDHMS = "{0}d {1}h {2}m {3}s";
  /// <summary>
  /// Dhms - Day, Hour, Minute, Second Format     Default: {0}h {1}m {2}s
  /// </summary>
  private readonly String ms_DhmsHMS = "{0}h {1}m {2}s";
  /// <summary>
  /// Dhms - Day, Hour, Minute, Second Format     Default: {0}m {1}s
  /// </summary>
  private readonly String ms_DhmsMS = "{0}m {1}s";
  /// <summary>
  /// Dhms - Day, Hour, Minute, Second Format     Default: {0}s
  /// </summary>
  private readonly String ms_DhmsS = "{0}s";
  /// <summary>
  /// Days, Hours, Min, Sec Format    Default: {0} days {1} hours {2} min
  /// </summary>
  private readonly String ms_DaysHoursMin = "{0} days {1} hours {2} min";
  /// <summary>
  /// Days, Hours, Min, Sec Format    Default: {0} hours {1} min
  /// </summary>
  private readonly String ms_HoursMin = "{0} hours {1} min";
  /// <summary>
  /// Days, Hours, Min, Sec Format    Default: {0} min {1} sec
  /// </summary>
  private readonly String ms_MinSec = "{0} min {1} sec";
  /// <summary>
  /// Days, Hours, Min, Sec Format    Default: {0} sec
  /// </summary>
  private readonly String ms_Sec = "{0} sec";



      public k_TimeFormatter()
      {

      }
   public k_TimeFormatter (
      String as_NegativeFormat,		          // 0
	    String as_F1Days,		                  // 1
	    String as_F1Hours,			                // 2
	    String as_F1Minutes,	                    // 3
	    String as_F1Seconds,		                // 4
	    String as_F1DaysShort,		              // 5
	    String as_F1HrsShort,	                  // 6
	    String as_F1MinShort,		                // 7
	    String as_F1SecShort,	                  // 8
	    String as_F2DH,	                        // 9
	    String as_F2HM,		                    // 10
	    String as_F2M,		                      // 11
	    String as_F2S,		                      // 12
	    String as_F2DaysHrsShort,		            //13
	    String as_F2HrsMinShort,		            //14
	    String as_F2MinShort,		                // 15
	    String as_F2SecShort,	                  // 16
	    String as_F2DaysHours,		              // 17
	    String as_F2HoursMinutes,   	          // 18
	    String as_F2Minutes,	                  // 19
	    String as_F2Seconds,		                // 20
	    String as_DhmDHM,		                    // 21
	    String as_DhmHM,			                  // 22
	    String as_DhmM,		                      // 23
	    String as_DhmsDHMS,		                  // 24
	    String as_DhmsHMS,		                  // 25
	    String as_DhmsMS,		                    // 26
	    String as_DhmsS,		                    // 27
	    String as_DaysHoursMin,		              // 28
	    String as_HoursMin,		                  // 29
	    String as_MinSec,		                    // 30
	    String as_Sec               		        // 31
      )
      {

     Load(ref ms_NegativeFormat, as_NegativeFormat);
     Load(ref ms_F1Days, as_F1Days);
     Load(ref ms_F1Hours, as_F1Hours);
     Load(ref ms_F1Minutes, as_F1Minutes);
     Load(ref ms_F1Seconds, as_F1Seconds);
     Load(ref ms_F1DaysShort, as_F1DaysShort);
     Load(ref ms_F1HrsShort, as_F1HrsShort);
     Load(ref ms_F1MinShort, as_F1MinShort);
     Load(ref ms_F1SecShort, as_F1SecShort);
     Load(ref ms_F2DH, as_F2DH);
     Load(ref ms_F2HM, as_F2HM);
     Load(ref ms_F2M, as_F2M);
     Load(ref ms_F2S, as_F2S);
     Load(ref ms_F2DaysHrsShort, as_F2DaysHrsShort);
     Load(ref ms_F2HrsMinShort, as_F2HrsMinShort);
     Load(ref ms_F2MinShort, as_F2MinShort);
     Load(ref ms_F2SecShort, as_F2SecShort);
     Load(ref ms_F2DaysHours, as_F2DaysHours);
     Load(ref ms_F2HoursMinutes, as_F2HoursMinutes);
     Load(ref ms_F2Minutes, as_F2Minutes);
     Load(ref ms_F2Seconds, as_F2Seconds);
     Load(ref ms_DhmDHM, as_DhmDHM);
     Load(ref ms_DhmHM, as_DhmHM);
     Load(ref ms_DhmM, as_DhmM);
     Load(ref ms_DhmsDHMS, as_DhmsDHMS);
     Load(ref ms_DhmsHMS, as_DhmsHMS);
     Load(ref ms_DhmsMS, as_DhmsMS);
     Load(ref ms_DhmsS, as_DhmsS);
     Load(ref ms_DaysHoursMin, as_DaysHoursMin);
     Load(ref ms_HoursMin, as_HoursMin);
     Load(ref ms_MinSec, as_MinSec);
     Load(ref ms_Sec, as_Sec);
      	
      }
      public k_TimeFormatter(IStringTable ak_StringTable,
	         Int32?	ai_NegativeFormatId,
		       Int32?	ai_F1DaysId,
		       Int32?	ai_F1HoursId,
		       Int32?	ai_F1MinutesId,
		       Int32?	ai_F1SecondsId,
		       Int32?	ai_F1DaysShortId,
		       Int32?	ai_F1HrsShortId,
		       Int32?	ai_F1MinShortId,
		       Int32?	ai_F1SecShortId,
		       Int32?	ai_F2DHId,
		       Int32?	ai_F2HMId,
		       Int32?	ai_F2MId,
		       Int32?	ai_F2SId,
		       Int32?	ai_F2DaysHrsShortId,
		       Int32?	ai_F2HrsMinShortId,
		       Int32?	ai_F2MinShortId,
		       Int32?	ai_F2SecShortId,
		       Int32?	ai_F2DaysHoursId,
		       Int32?	ai_F2HoursMinutesId,
		       Int32?	ai_F2MinutesId,
		       Int32?	ai_F2SecondsId,
		       Int32?	ai_DhmDHMId,
		       Int32?	ai_DhmHMId,
		       Int32?	ai_DhmMId,
		       Int32?	ai_DhmsDHMSId,	
		       Int32?	ai_DhmsHMSId,	
		       Int32?	ai_DhmsMSId,		
		       Int32?	ai_DhmsSId,			
		       Int32?	ai_DaysHoursMinId,			
		       Int32?	ai_HoursMinId,				
		       Int32?	ai_MinSecId,				
		       Int32?	ai_SecId)				
      {       
      	
      	
      	mk_StringTable = ak_StringTable;
      	
     	Load(ref mi_NegativeFormat, ai_NegativeFormatId);
     Load(ref mi_F1Days, ai_F1DaysId);
     Load(ref mi_F1Hours, ai_F1HoursId);
     Load(ref mi_F1Minutes, ai_F1MinutesId);
     Load(ref mi_F1Seconds, ai_F1SecondsId);
     Load(ref mi_F1DaysShort, ai_F1DaysShortId);
     Load(ref mi_F1HrsShort, ai_F1HrsShortId);
     Load(ref mi_F1MinShort, ai_F1MinShortId);
     Load(ref mi_F1SecShort, ai_F1SecShortId);
     Load(ref mi_F2DH, ai_F2DHId);
     Load(ref mi_F2HM, ai_F2HMId);
     Load(ref mi_F2M, ai_F2MId);
     Load(ref mi_F2S, ai_F2SId);
     Load(ref mi_F2DaysHrsShort, ai_F2DaysHrsShortId);
     Load(ref mi_F2HrsMinShort, ai_F2HrsMinShortId);
     Load(ref mi_F2MinShort, ai_F2MinShortId);
     Load(ref mi_F2SecShort, ai_F2SecShortId);
     Load(ref mi_F2DaysHours, ai_F2DaysHoursId);
     Load(ref mi_F2HoursMinutes, ai_F2HoursMinutesId);
     Load(ref mi_F2Minutes, ai_F2MinutesId);
     Load(ref mi_F2Seconds, ai_F2SecondsId);
     Load(ref mi_DhmDHM, ai_DhmDHMId);
     Load(ref mi_DhmHM, ai_DhmHMId);
     Load(ref mi_DhmM, ai_DhmMId);
     Load(ref mi_DhmsDHMS, ai_DhmsDHMSId);
     Load(ref mi_DhmsHMS, ai_DhmsHMSId);
     Load(ref mi_DhmsMS, ai_DhmsMSId);
     Load(ref mi_DhmsS, ai_DhmsSId);
     Load(ref mi_DaysHoursMin, ai_DaysHoursMinId);
     Load(ref mi_HoursMin, ai_HoursMinId);
     Load(ref mi_MinSec, ai_MinSecId);
     Load(ref mi_Sec, ai_SecId);

      }//public k_TimeFormatter(IStringTable ak_StringTable,
      public String Format1DayHourMinuteSecond(TimeSpan ak_Interval)
      {
      	
      	
      	return  FormatGeneric(ak_Interval, _Format1DayHourMinuteSecond);
      	
      }
       public String Format1DayHourMinSec(TimeSpan ak_Interval)
      {
      	
      	
      	return  FormatGeneric(ak_Interval, _Format1DayHourMinSec);
      	
      }
       public String Format2DHMS(TimeSpan ak_Interval)
      {
      	
      	
      	return  FormatGeneric(ak_Interval, _Format2DHMS);
      	
      }
      public String Format2DaysHrsMinSec(TimeSpan ak_Interval)
      {
      	
      	
      	return  FormatGeneric(ak_Interval, _Format2DaysHrsMinSec);
      	
      }
      public String Format2DayHourMinuteSecond(TimeSpan ak_Interval)
      {
      	
      	
      	return  FormatGeneric(ak_Interval, _Format2DayHourMinuteSecond);
      	
      }
      public String FormatDHM(TimeSpan ak_Interval)
      {
      	
      	
      	return  FormatGeneric(ak_Interval, _FormatDHM);
      	
      }
       public String FormatDHMS(TimeSpan ak_Interval)
      {
      	
      	
      	return  FormatGeneric(ak_Interval, _FormatDHMS);
      	
      }
        public String FormatDayHourMinSec(TimeSpan ak_Interval)
      {
      	
      	
      	return  FormatGeneric(ak_Interval, _FormatDayHourMinSec);
      	
      }
      
     
      
      private delegate String TimeFormatter(TimeSpan ak_Interval);
      private String FormatGeneric(TimeSpan ak_Interval,
                                    TimeFormatter ak_TimeFormatter)
      {
      	Boolean lb_Negative = ak_Interval < TimeSpan.Zero;
      	
      	
        if (lb_Negative)
        	
        {
        	
        	ak_Interval = -ak_Interval;
        	
        	
        }
        
        String ls_TimeChars = ak_TimeFormatter(ak_Interval);
        
        if (lb_Negative)
        	
          return  String.Format(NegativeFormat ,ls_TimeChars);
         
         
         
         
        return ls_TimeChars;
        
        
      }
      private String _Format1DayHourMinuteSecond(TimeSpan ak_Interval)
      {

	       if (ak_Interval.TotalDays >= 1)
	       	
	       	 return String.Format(F1Days, ak_Interval.Days);
	       	 
	       	 
	        if (ak_Interval.TotalHours >= 1)
	       	
	       	 return String.Format(F1Hours, ak_Interval.Hours);
	       	  
	       	 
	        if (ak_Interval.TotalMinutes >= 1)
	       	
	       	 return String.Format(F1Minutes, ak_Interval.Minutes);
	       	 
	       	return String.Format(F1Seconds, ak_Interval.Seconds);
        
        
      }
      private String _Format1DayHourMinSec(TimeSpan ak_Interval)
       {

	       if (ak_Interval.TotalDays >= 1)
	       	
	       	 return String.Format(F1DaysShort, ak_Interval.Days);
	       	 
	     
	        if (ak_Interval.TotalHours >= 1)
	       	
	       	 return String.Format(F1HrsShort, ak_Interval.Hours);
	       	  
	     
	        if (ak_Interval.TotalMinutes >= 1)
	       	
	       	 return String.Format(F1MinShort, ak_Interval.Minutes);
	             	 
        return String.Format(F1SecShort, ak_Interval.Seconds);
        
       }
      private String _Format2DHMS(TimeSpan ak_Interval)
      {

	       if (ak_Interval.TotalDays >= 1)
	       	
	       	 return String.Format(F2DH, ak_Interval.Days, ak_Interval.Hours);
	       	 
	     
        if (ak_Interval.TotalHours >= 1)
	       	
	       	 return String.Format(F2HM, ak_Interval.Hours, ak_Interval.Minutes);
	       	 
       
        if (ak_Interval.TotalMinutes >= 1)
	       	
	       	 return String.Format(F2M, ak_Interval.Minutes);
	       	 
	     return String.Format(F2S, ak_Interval.Seconds);
        
        
      }
      private String _Format2DaysHrsMinSec(TimeSpan ak_Interval)
       {

	       if (ak_Interval.TotalDays >= 1)
	       	
	       	 return String.Format(F2DaysHrsShort, ak_Interval.Days, ak_Interval.Hours);
	       	 
	       
        if (ak_Interval.TotalHours >= 1)
	       	
	       	 return String.Format(F2HrsMinShort, ak_Interval.Hours, ak_Interval.Minutes);
	       	 
	        
        if (ak_Interval.TotalMinutes >= 1)
	       	
	       	 return String.Format(F2MinShort, ak_Interval.Minutes);
	       	 
	        return String.Format(F2SecShort, ak_Interval.Seconds);
        
        
       }
      private String _Format2DayHourMinuteSecond(TimeSpan ak_Interval)
       {

	       if (ak_Interval.TotalDays >= 1)
	       	
	       	 return String.Format(F2DaysHours, ak_Interval.Days, ak_Interval.Hours);
	       	 
	      
        if (ak_Interval.TotalHours >= 1)
	       	
	       	 return String.Format(F2HoursMinutes, ak_Interval.Hours, ak_Interval.Minutes);
	       	 
	     
        if (ak_Interval.TotalMinutes >= 1)
	       	
	       	 return String.Format(F2Minutes, ak_Interval.Minutes);
	       	 
	     return String.Format(F2Seconds, ak_Interval.Seconds);
        
        
      }
      private String _FormatDHMS(TimeSpan ak_Interval)
       {

	       if (ak_Interval.TotalDays >= 1)
	       	
	       	 return String.Format(DhmsDHMS, ak_Interval.Days,       	                                ak_Interval.Hours,
	       	                                ak_Interval.Minutes,
	       	                                ak_Interval.Seconds);
	       	 
	        
        if (ak_Interval.TotalHours >= 1)
	       	
	       	 return String.Format(DhmsHMS, ak_Interval.Hours,                                  ak_Interval.Minutes,
	       	                                ak_Interval.Seconds);
	       	 
	        
        if (ak_Interval.TotalMinutes >= 1)
	       	
	       	 return String.Format(DhmsMS,  ak_Interval.Minutes,                                ak_Interval.Seconds);
	       	 
	       	 
	     return String.Format(DhmsS, ak_Interval.Seconds);
        
        
      }
       private String _FormatDHM(TimeSpan ak_Interval)
       {

	       if (ak_Interval.TotalDays >= 1)
	       	
	       	 return String.Format(DhmDHM, ak_Interval.Days,                                ak_Interval.Hours,
	       	                            ak_Interval.Minutes);
	       	 
	     
        if (ak_Interval.TotalHours >= 1)
	       	
	       	 return String.Format(DhmHM, ak_Interval.Hours,                                    ak_Interval.Minutes);
	       	 
	      return String.Format(DhmM, ak_Interval.Minutes);
       }

      private String _FormatDayHourMinSec(TimeSpan ak_Interval)
      {

	       if (ak_Interval.TotalDays >= 1)
	       	
	       	 return String.Format(DaysHoursMin, ak_Interval.Days,                                    ak_Interval.Hours,                              ak_Interval.Minutes);
	       	 
	        
        if (ak_Interval.TotalHours >= 1)
	       	
	       	 return String.Format(HoursMin, ak_Interval.Hours,                                      ak_Interval.Minutes);
	       	 
	        
        if (ak_Interval.TotalMinutes >= 1)
	       	
	       	 return String.Format(MinSec, ak_Interval.Minutes,                                      ak_Interval.Seconds);
	       	 
	     return String.Format(Sec, ak_Interval.Seconds);
        
      }
      
      

  }//public class k_TimeFormatter
}
