using System;
using CommandLine;
using JsonRPC.Windows.NetPipes;
using GarmeVan.Common.Module;
using GarmeVan.SystemPatcher.Commands;

/// <summary>
/// The patcher's start: parses the verb, connects to the GarmeVan service and runs the verb's handler; its result is the
/// exit code.
/// </summary>
internal static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        var parsed = Parser.Default.ParseArguments(args,
            typeof(ApplyDefaultSettingsOptions), typeof(ChangePasswordOptions), typeof(CreateUserOptions), typeof(DeleteUserOptions),
            typeof(FailWhenSkUserIsLoggedInOptions), typeof(RepairProfileAccessOptions), typeof(DisplayUiOptions),
            typeof(RegisterOEMOptions), typeof(UnregisterOEMOptions), typeof(RemoveServiceSettingsOptions));
        if (parsed.Tag == ParserResultType.NotParsed)
            return (int)CommandReturnCode.ParsingError;

        using (var client = NetPipeClient.MessageClient(MessageServerNames.Service, "GarmeVan.SystemPatcher"))
        {
            client.Start();
            return (int)Run(client, parsed.Value);
        }
    }

    /// <summary>Runs the handler of the parsed verb.</summary>
    internal static CommandReturnCode Run(JsonRPC.MessageClient client, object options)
    {
        switch (options)
        {
            case CreateUserOptions o: return new CreateUserCommand(client, new ApplyDefaultSecuritySettingsCommand(client)).Execute(o);
            case ApplyDefaultSettingsOptions o: return new ApplyDefaultSecuritySettingsCommand(client).Execute(o);
            case ChangePasswordOptions o: return new ChangePasswordHandler(client).Execute(o);
            case DeleteUserOptions o: return new DeleteUserCommand(client).Execute(o);
            case FailWhenSkUserIsLoggedInOptions o: return new FailIfUserLoggedInCommand(client).Execute(o);
            case RepairProfileAccessOptions o: return new RepairProfileAccessHandler(client).Execute(o);
            case DisplayUiOptions o: return new DisplayUiCommand(client).Execute(o);
            case RegisterOEMOptions o: return new RegisterOemCommand(client).Execute(o);
            case UnregisterOEMOptions o: return new UnregisterOemHandler(client).Execute(o);
            case RemoveServiceSettingsOptions o: return new RemoveServiceSettingsCommand(client).Execute(o);
            default: return CommandReturnCode.ParsingError;
        }
    }
}
