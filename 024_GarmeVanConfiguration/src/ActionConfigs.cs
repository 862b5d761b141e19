namespace GarmeVan.Configuration
{
    // The actions of ExecuteActionConfig that take no settings: their presence selects the action.
    public class DisplayAdministrationDialogConfig { }

    public class ExitGarmeVanActionConfig { }

    public class InvokeScreenReaderElementActionConfig { }

    public class LogoutGarmeVanActionConfig { }

    public class LogoutUserActionConfig { }

    public class RestartMachineActionConfig { }

    public class RestartGarmeVanActionConfig { }

    public class ShowFileManagerActionConfig { }

    public class ShutdownMachineActionConfig { }

    public class SpeakScreenReaderElementActionConfig { }

    public class StopScreenReaderSpeechActionConfig { }

    public class ToggleVirtualKeyboardActionConfig { }
}
