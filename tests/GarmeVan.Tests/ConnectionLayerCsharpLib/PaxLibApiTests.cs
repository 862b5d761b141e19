using System;
using System.Threading.Tasks;
using Connection.Layer.Csharp.Lib;
using Connection.Layer.Csharp.Lib.src;
using Connection.Layer.Csharp.Lib.src.Model;
using MPos.ConnectionLayer;
using Xunit;

namespace GarmeVan.Tests.ConnectionLayerCsharpLib
{
    // The 003 jobs through PaxLibApi against the stand-in native library (stubs/ConnectionLayerCLib).
    public class PaxLibApiTests
    {
        private readonly PaxLibApi api = new PaxLibApi();

        private async Task Connected()
        {
            Assert.True(await api.Startup());
            Assert.True(await api.Connect(new ConnectRequest { DeviceIdentifier = (int)DeviceIdentifier.PAX, CommDeviceType = (int)CommDeviceType.CommDeviceSerial, DeviceName = "COM3" }));
        }

        // Start-up, connect, then the status as PAXDevice.PosStatus parses it.
        [Fact]
        public async Task StartsAndConnects()
        {
            await Connected();
            Assert.Equal(1, api.IsStartedUp());
            Assert.Equal(MobilePosStatus.MOBILE_POS_STATUS_CONNECTED_ONLINE, (MobilePosStatus)Enum.Parse(typeof(MobilePosStatus), api.GetPosStatus()));
            Assert.Equal(MobilePosAdapterEvent.MOBILE_POS_ADAPTER_EVENT_POSCONNECTION, (MobilePosAdapterEvent)Enum.Parse(typeof(MobilePosAdapterEvent), api.GetPosEvent()));
            Assert.True(await api.Disconnect());
        }

        // Terminal information, text up to the first 0.
        [Fact]
        public async Task ReadsTerminalInformation()
        {
            await Connected();
            Assert.Equal("POS-COM3", api.GetPosId());
            Assert.Equal("TID00001", api.GetPosTerminalId());
            Assert.Equal("TID00001", api.GetPosInfo().terminalId);
            Assert.Equal("stand-in 1.0", api.GeSoftwareVersion());
        }

        // A payment gets a new transaction id; its reversal names it; a refund follows.
        [Fact]
        public async Task PaysReversesAndRefunds()
        {
            await Connected();
            var first = await api.Payment(250, 1, "", "");
            var second = await api.PaymentCashback(100, 20, "", "", "");
            Assert.Equal(250, first.amount);
            Assert.Equal(120, second.amount);
            Assert.Equal(int.Parse(first.responseBase.idtrx) + 1, int.Parse(second.responseBase.idtrx));
            var reversal = await api.ReversePayment();
            Assert.Equal(second.responseBase.idtrx, reversal.paymentIdtrx);
            Assert.Equal(0, reversal.responseBase.transactionResult);
            Assert.Equal(40, (await api.Refund(40)).amount);
        }

        // Pre-authorisation, totals, and session close.
        [Fact]
        public async Task AuthorizesAndTotals()
        {
            await Connected();
            Assert.Equal("C1", (await api.ClosePreAuthorization(70, "C1", "1234", "", "", "", "")).preAuthorizationCode);
            Assert.Equal(90, (await api.PreAuthorization(90, "", "")).amount);
            Assert.NotNull((await api.LocalTotals()).totals);
            Assert.True(await api.CloseSession());
            Assert.Equal("0", (await api.HostTotals()).totals);
        }

        // Parameter download for a bank host; card operations.
        [Fact]
        public async Task DownloadsParametersAndTalksToCard()
        {
            await Connected();
            Assert.Equal((int)BankHost.BANK_HOST_CREDIT, (await api.Dll(BankHost.BANK_HOST_CREDIT, "1")).dllResult);
            Assert.Equal("OK PING", (await api.CardInteraction("PING")).response);
            Assert.Equal("OK READ", (await api.CardInteractionRequest(new CardInteractionRequest { command = "READ" })).response);
            Assert.Equal("acquired 7", (await api.DataAcquisition(new DataAcquisitionRequest { idtrx = "7" })).data);
            Assert.NotNull(await api.ReadNationalCard(10, 1));
        }
    }
}
