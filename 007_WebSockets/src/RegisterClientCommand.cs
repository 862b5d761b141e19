/*
 * Sends a registration request and applies the server's answer locally. GetData builds a dynamic
 * header holding a Base64 SHA-512 hash from SettingsHashHelper, reads the hash back and stores it
 * in RegisterData.Data before sending. ProcessResult copies the result into the response given out
 * by the constructor, updates the license file and the active feed through late-bound calls, and
 * completes the command after a single round. The private helpers build C# runtime binder call
 * sites that look members up by name at run time. EmptyCommandResult is a Json.NET-serializable
 * result with no members of its own.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Tools;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Net;
using GarmeVan.Remote.Client;

/// <summary>
/// RegisterClientCommand
/// </summary>
internal sealed class RegisterClientCommand : ClientCommandBase
{
	private readonly object	activeFeed;
	private readonly IBlackboardManager blackboardManager;
	private readonly ILocalSettings settings;

	private readonly RegisterData registrationData;
	private readonly RegisterClientCommandResponse response;
	private readonly string currentLicenseFileName;

	/// <summary>
	/// Initializes a new instance of the <see cref="RegisterClientCommand"/> class.
	/// </summary>
	/// <param name="blackboardManager">The blackboard manager.</param>
	/// <param name="settings">The settings.</param>
	/// <param name="currentLicenseFileName"></param>
	/// <param name="activeFeed"></param>
	/// <param name="appVersion">The app version.</param>
	/// <param name="timezone">The timezone.</param>
	/// <param name="address">The address.</param>
	/// <param name="licenseHolder">The license holder.</param>
	/// <param name="features">The features.</param>
	/// <param name="country">The country.</param>
	/// <param name="behaviour"></param>
	/// <param name="response">The response.</param>
	public RegisterClientCommand(IBlackboardManager blackboardManager, ILocalSettings settings, string currentLicenseFileName, object activeFeed, string licenseHolder, string userName, Version appVersion, TimeZoneInfo timezone, PostalAddress address, string country, ClientProductFeatures features, string licenseFilter, e_AddMachineBehaviour behaviour, out RegisterClientCommandResponse response)
		: base(ResourceStringDecoder.GetString(-1797221982), 1)
	{
		// Only blackboardManager is checked. The settings, the license file name and activeFeed
		// are stored as given, so a null value shows up later, in GetData or ProcessResult.
		Requires.NotNull(blackboardManager, ResourceStringDecoder.GetString(-1797223194));

		this.blackboardManager	= blackboardManager;
		this.settings			= settings;
		this.registrationData	= new RegisterData(licenseHolder, userName, appVersion, timezone,
			                                               address, country, features, licenseFilter, behaviour);
		// The response is created here and handed out through the out parameter, so the caller
		// holds it before the server answers. ProcessResult fills it in.
		this.response			= response = new RegisterClientCommandResponse();
		this.currentLicenseFileName = currentLicenseFileName;
		this.activeFeed			= activeFeed;
	}

	///<inheritdoc/>
	public override ClientCommandData GetData()
	{
		object licenseInfo	= GetHeader();

		// The hash is null when no value is stored in the settings. The cast still succeeds, and
		// Data is then null.
		string settingsHash	= (string)GetMember(licenseInfo, ResourceStringDecoder.GetString(-1797220772));
		registrationData.Data = settingsHash;

		return new ClientCommandData(ResourceStringDecoder.GetString(-1797221982), registrationData);
	}

	///<inheritdoc/>
	public override Type GetResultType()
	{
		return typeof(RegisterResult);
	}

	///<inheritdoc/>
	public override void ProcessResult(ClientCommandResult result)
	{
		var registerResult	= (RegisterResult)result;

		// The response is filled before the license file is written. If the file update throws,
		// the response already holds the result, but the command is never marked completed.
		registerResult.CopyTo(this.response);
		UpdateLicenseFile(registerResult);
		SetCompleted(true);
	}

	private void UpdateLicenseFile(object registerResult)
	{
		// A member of the result is passed to a static ProtectedDataHelper method that is chosen
		// by name at run time. Its return value is then written to the current license file
		// through a static File method, also chosen by name.
		object protectedData	= InvokeStatic(typeof(ProtectedDataHelper), ResourceStringDecoder.GetString(-1797220799),
			GetMember(registerResult, ResourceStringDecoder.GetString(-1797220749)));

		InvokeFileMethod(ResourceStringDecoder.GetString(-1797220744), this.currentLicenseFileName, protectedData);

		// Two more members of the result are read dynamically. One goes to a static Array method
		// and the other to a method on activeFeed, which must expose a matching method at run time
		// or the binder throws.
		object feedValue		= GetMember(registerResult, ResourceStringDecoder.GetString(-1797220844));
		object arrayValue		= GetMember(registerResult, ResourceStringDecoder.GetString(-1797220839));

		InvokeStaticDiscarded(typeof(Array), ResourceStringDecoder.GetString(-1797220850), arrayValue);
		InvokeDiscarded(this.activeFeed, ResourceStringDecoder.GetString(-1797220816), feedValue);
	}

	/// <summary>
	/// Returns an ExpandoObject with one member, copied from the expando built by GetSettingsHash.
	/// The header therefore carries the same Base64 hash under its own member name.
	/// </summary>
	private object GetHeader()
	{
		object config	= new ExpandoObject();

		SetMember(config, ResourceStringDecoder.GetString(-1797220772),
			GetMember(GetSettingsHash(), ResourceStringDecoder.GetString(-1797220817)));

		return config;
	}

	private object GetSettingsHash()
	{
		object hash		= new ExpandoObject();

		SetMember(hash, ResourceStringDecoder.GetString(-1797220817), SettingsHashHelper.ComputeSettingsHashBase64(this.settings));

		return hash;
	}

	/// <summary>
	/// Creates a new call site on every call, with RegisterClientCommand as the binding context. On
	/// an ExpandoObject, reading a member that was never set makes the binder throw.
	/// </summary>
	private static object GetMember(object target, string name)
	{
		var site = CallSite<Func<CallSite, object, object>>.Create(
			Binder.GetMember(CSharpBinderFlags.None, name, typeof(RegisterClientCommand),
				new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) }));

		return site.Target(site, target);
	}

	/// <summary>
	/// On an ExpandoObject this adds the named member or replaces its value.
	/// </summary>
	private static void SetMember(object target, string name, object value)
	{
		var site = CallSite<Func<CallSite, object, object, object>>.Create(
			Binder.SetMember(CSharpBinderFlags.None, name, typeof(RegisterClientCommand),
				new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));

		site.Target(site, target, value);
	}

	/// <summary>
	/// The IsStaticType flag on the first argument makes the binder call a static method of the
	/// given type, rather than a method of the Type object itself. The method's return value is
	/// passed back.
	/// </summary>
	private static object InvokeStatic(Type type, string name, object argument)
	{
		var site = CallSite<Func<CallSite, Type, object, object>>.Create(
			Binder.InvokeMember(CSharpBinderFlags.None, name, null, typeof(RegisterClientCommand),
				new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));

		return site.Target(site, type, argument);
	}

	/// <summary>
	/// Works like InvokeStatic, but ResultDiscarded lets the binder accept a method that returns
	/// nothing.
	/// </summary>
	private static void InvokeStaticDiscarded(Type type, string name, object argument)
	{
		var site = CallSite<Action<CallSite, Type, object>>.Create(
			Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, name, null, typeof(RegisterClientCommand),
				new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));

		site.Target(site, type, argument);
	}

	/// <summary>
	/// Calls a static method of System.IO.File. The file name is bound at its compile-time type,
	/// string, while the argument's run-time type decides the overload.
	/// </summary>
	private static void InvokeFileMethod(string name, string fileName, object argument)
	{
		var site = CallSite<Action<CallSite, Type, string, object>>.Create(
			Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, name, null, typeof(RegisterClientCommand),
				new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.IsStaticType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));

		site.Target(site, typeof(File), fileName, argument);
	}

	/// <summary>
	/// Calls an instance method chosen by the target's run-time type and discards any result.
	/// </summary>
	private static void InvokeDiscarded(object target, string name, object argument)
	{
		var site = CallSite<Action<CallSite, object, object>>.Create(
			Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, name, null, typeof(RegisterClientCommand),
				new[]
				{
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
					CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
				}));

		site.Target(site, target, argument);
	}
}

[JsonObject]
internal sealed class EmptyCommandResult : ClientCommandResult
{
	public EmptyCommandResult()
	{
	}
}
