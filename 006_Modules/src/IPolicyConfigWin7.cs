/*
 * COM interface for reading and changing audio endpoint settings, including making an endpoint the
 * default for one ERole through SetDefaultEndpoint. PreserveSig keeps each method's HRESULT as its
 * int return instead of turning failures into exceptions, so callers must check it: 0 means
 * success and negative values mean failure.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using GarmeVan.Modules.Audio.PolicyConfig;

[Guid("f8679f50-850a-41cf-9c72-430f290290c8")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
internal interface IPolicyConfigWin7
{
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetMixFormat(string deviceName, IntPtr format);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetDeviceFormat(string deviceName, bool isDefault, IntPtr format);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int ResetDeviceFormat(string deviceName);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int SetDeviceFormat(string deviceName, IntPtr endpointFormat, IntPtr mixFormat);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetProcessingPeriod(string deviceName, bool isDefault, IntPtr defaultPeriod, IntPtr minimumPeriod);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int SetProcessingPeriod(string deviceName, IntPtr period);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetShareMode(string deviceName, IntPtr shareMode);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int SetShareMode(string deviceName, IntPtr shareMode);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int GetPropertyValue(string deviceName, bool isFxStore, IntPtr key, IntPtr value);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int SetPropertyValue(string deviceName, bool isFxStore, IntPtr key, IntPtr value);

    /// <summary>
    /// Each call sets one role, so making a device the default for all three roles takes three
    /// calls.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig)]
    int SetDefaultEndpoint(string deviceName, ERole role);

    [MethodImpl(MethodImplOptions.PreserveSig)]
    int SetEndpointVisibility(string deviceName, bool isVisible);
}
