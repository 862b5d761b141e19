using GarmeVan.SiteRemote;
using System;
using System.ComponentModel;
using System.Threading;

namespace GarmeVan.Modules.SiteRemote
{
  /// <summary>
  /// Base-Class for RemoteJobs
  /// </summary>
  public abstract class SiteRemoteJobBase
  {
    protected const int E_FAIL = unchecked((int)0x80004005);
    protected AutoResetEvent _Abort;
    public abstract void Execute(System.Collections.Generic.Dictionary<string, string> arguments);
    protected DryIoc.Container container;

    public SiteRemoteJobBase(string name, DryIoc.Container container)
    {
      this.container = container;
      Name = name;
      Result = (int)JobErrors.NoError;
      ErrorCode = 0;
      ResultMask = (int)ResultMaskFlags.ErrorNone;
      TimeOut = 0;
    }


    protected void SetResult(JobErrors result)
    {
      Result = (int)result;
    }

    protected void SetResult(int result)
    {
      Result = result;
    }

    protected void SetResult(JobErrors result, int errorCode)
    {
      SetResult((int)result, errorCode, string.Empty);
    }

    protected void SetResult(int ai_Result, int ai_ErrorCode)
    {
      SetResult(ai_Result, ai_ErrorCode, string.Empty);
    }

    protected void SetResult(JobErrors result, int errorCode, string errorMessage)
    {
      SetResult((int)result, errorCode, errorMessage);
    }

    public void SetResult(int resultCode, int errorCode, string as_ErrorMsg)
    {
      Result = resultCode;
      ErrorCode = errorCode;
      ResultMask |= (int)ResultMaskFlags.ErrorCode;
      if (as_ErrorMsg != string.Empty)
      {
        ErrorMessage = as_ErrorMsg;
        ResultMask |= (int)ResultMaskFlags.ErrorMsg;
      }
    }

    protected void SetSystemErrorResult(int resultCode, int errorCode)
    {
      Result = resultCode;
      ErrorCode = errorCode;
      ResultMask |= (int)ResultMaskFlags.ErrorCode;
      ErrorMessage = new Win32Exception(ErrorCode).Message;
    }

    public virtual void Abort()
    {
    }

    public string JobId { get; set; }

    public string Name { get; }

    public int Result { get; private set; }

    public int ResultMask { get; private set; }

    public string ErrorMessage { get; private set; }

    public int ErrorCode { get; private set; }

    public void SetAbortHandle(AutoResetEvent abortHandle)
    {
      _Abort = abortHandle;
    }

    public int TimeOut { get; }

    public bool Pending { get; set; }

    [Flags]
    public enum ResultMaskFlags
    {
      ErrorNone = 0x0,
      ErrorCode = 0x1,
      ErrorMsg = 0x2,
      ErrorAll = 0xFF
    }

    public event JobCompletedEventHandler JobCompleted;

    protected void FireJobCompleted()
    {
      if (JobCompleted != null)
      {
        JobCompleted(this);
      }
    }
  }
}
