/*
 * Asks a smart hopper where a given money value is routed and returns the route read from the
 * reply's first data byte.
 */
namespace CCTalk.Commands.SmartHopper
{
    public static class GetNoteRoute
    {
        public static Route Execute(MoneyInfoBase money, ICommandContext commandContext) => command.Execute(commandContext, new MoneyPayload(money)).Route;
        
        private static readonly Command<MoneyPayload, Response, SmartHopperCommandHeader, Header> command = new Command<MoneyPayload, Response, SmartHopperCommandHeader, Header>(SmartHopperCommandHeader.GetNoteRoute);
        
        public enum Route
        {
            /// <summary>
            /// Parsing an unsigned byte never gives -1, so Error remains only when no reply was
            /// parsed.
            /// </summary>
            Error   = -1,
            Payout  = 0,
            Cashbox = 1
        }
        
        public class Response : FrameCommandResponse<SmartHopperCommandHeader>
        {
            public override void OnCommandSucceeded() => CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, $"Route: {Route}");

            /// <summary>
            /// Bytes other than 0 or 1 become unnamed enum values, so a 2 is logged as Route: 2.
            /// </summary>
            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<SmartHopperCommandHeader> command, ICommandPayload payload, ResponseFrame<Header> responseFrame) => Route = (Route) responseFrame.Data[0];

            public Route Route = Route.Error;
        }
    }
}
