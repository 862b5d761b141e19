using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts.Cryptography;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Images;
using GarmeVan.Modules.Contracts.Payment;
using GarmeVan.Modules.Contracts.Storage;
using GarmeVan.Modules.Contracts.Timers;
using GarmeVan.Modules.Contracts.Users;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.Modules.CoreModules
{
    public class WalletTimersImagesCryptoTests
    {
        [Fact] // currencies, conversion, a transaction completed once and claimed once
        public void PaymentWalletConvertsAndCompletesTransactions()
        {
            using var host = new ModulesHost();
            var payment = host.Module<IPayment, GarmeVan.Modules.Payment.Payment>();
            var euro = payment.RegisterCurrency("Euro", "€", 1m, true);
            var token = payment.RegisterCurrency("Token", "T", 0.5m, false);
            Assert.Throws<InvalidOperationException>(() => payment.RegisterCurrency("Dollar", "$", 1m, true));
            Assert.Equal(2m, payment.ConvertValue(token, 4m, euro));

            ITransaction completed = null;
            payment.TransactionCompleted += t => completed = t;
            var transaction = payment.CreateTransaction(euro, 3m, "coffee", new JObject());
            Assert.Single(payment.PendingTransactions);
            transaction.Complete(JToken.FromObject("paid"));
            transaction.Cancel();
            Assert.Same(transaction, completed);
            Assert.Equal(TransactionStatus.Completed, transaction.Status);
            Assert.Empty(payment.PendingTransactions);
            Assert.True(transaction.ClaimUsage());
            Assert.False(transaction.ClaimUsage());
        }

        [Fact] // a countdown that triggers and stops; names are unique
        public async Task TimerCountsDownAndTriggers()
        {
            using var host = new ModulesHost();
            var timers = host.Module<ITimers, GarmeVan.Modules.Timers.Timers>();
            var timer = timers.Create("t", 0.2f);
            Assert.Throws<ArgumentException>(() => timers.Create("t", 1f));
            var triggered = new TaskCompletionSource<ITimer>();
            timers.Triggered += t => triggered.TrySetResult(t);
            timer.Start();
            Assert.Equal(TimerState.Running, timer.State);
            Assert.Same(timer, await Task.WhenAny(triggered.Task, Task.Delay(5000)).ContinueWith(_ => triggered.Task.IsCompleted ? triggered.Task.Result : null));
            Assert.Equal(TimerState.Stopped, timer.State);
            timers.Remove(timer);
            Assert.Null(timers.Find("t"));
        }

        [Fact] // a running timer set to no time left triggers at once instead of throwing
        public async Task RunningTimerSetToNoTimeLeftTriggers()
        {
            using var host = new ModulesHost();
            var timers = host.Module<ITimers, GarmeVan.Modules.Timers.Timers>();
            var timer = timers.Create("t", 60f);
            var triggered = new TaskCompletionSource<ITimer>();
            timers.Triggered += t => triggered.TrySetResult(t);
            timer.Start();
            timer.RemainingSeconds = 0;
            Assert.Same(triggered.Task, await Task.WhenAny(triggered.Task, Task.Delay(5000)));
            Assert.Equal(TimerState.Stopped, timer.State);
        }

        [Fact] // load, resize, data URI in the image's own format, save by extension
        public async Task ImageResizesAndEncodes()
        {
            using var host = new ModulesHost();
            var images = host.Module<IImages, GarmeVan.Modules.Images.Images>();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var bitmap = new Bitmap(40, 20)) bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
            var image = await images.LoadFromFile(file);
            await image.Resize(20, 10);
            Assert.Equal(20, image.Width);
            Assert.StartsWith("data:image/jpeg;base64,", image.GetDataUri(ImageFileType.Jpg));
            Assert.StartsWith("data:image/bmp;base64,", image.GetDataUri(ImageFileType.Bmp));
            Assert.StartsWith("data:image/", image.GetDataUri(ImageFileType.Auto));
            var jpg = Path.ChangeExtension(file, ".jpg");
            await image.Save(jpg, ImageFileType.Auto);
            using (var saved = System.Drawing.Image.FromFile(jpg)) Assert.Equal(System.Drawing.Imaging.ImageFormat.Jpeg, saved.RawFormat);
        }

        [Fact] // a GIF (indexed colours) resizes too
        public async Task GifImageResizes()
        {
            using var host = new ModulesHost();
            var images = host.Module<IImages, GarmeVan.Modules.Images.Images>();
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".gif");
            using (var bitmap = new Bitmap(40, 20)) bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Gif);
            var image = await images.LoadFromFile(file);
            await image.Resize(20, 10);
            Assert.Equal(20, image.Width);
            Assert.Equal(10, image.Height);
        }

        [Fact] // PBKDF2 password hashes verify; the given password encrypts and decrypts
        public void CryptoHashesAndEncrypts()
        {
            using var host = new ModulesHost();
            var crypto = host.Module<ICryptography, GarmeVan.Modules.Cryptography.Cryptography>();
            var hash = crypto.GeneratePasswordHash("secret");
            Assert.True(crypto.VerifyPasswordHash("secret", hash));
            Assert.False(crypto.VerifyPasswordHash("Secret", hash));
            Assert.Throws<NotSupportedException>(() => crypto.DeriveKey("scrypt", "x", new byte[8], 1, 8, DigestFunction.Sha256));
            Assert.Equal("text", crypto.DecryptString(crypto.EncryptString("text", "pw"), "pw"));
        }

        [Fact] // a user logs in with its password and gets its rights
        public void UserRightsFollowLogin()
        {
            using var host = new ModulesHost();
            var users = host.Module<IUsers, GarmeVan.Modules.Users.Users>();
            var user = users.CreateUser("anna", "pw", null);
            user.Rights.AddAllowedApplication("editor");
            user.Rights.AddAllowedUrlFilter(new GarmeVan.Configuration.UrlFilter { Host = "intranet.example" });
            Assert.False(users.CanStartApplication("editor"));
            Assert.False(user.TryLogin("wrong"));
            Assert.True(user.TryLogin("pw"));
            Assert.True(users.CanStartApplication("editor"));
            Assert.True(users.CanNavigateToUrl("https://intranet.example/a"));
            Assert.False(users.CanNavigateToUrl("https://elsewhere.example/"));
            users.LogoutAllUsers();
            Assert.False(users.CanStartApplication("editor"));
        }

        [Fact] // permanent entries are written encrypted and read back by the next storage; a cache clear keeps only those kept even after cleanup
        public void StorageKeepsPermanentEntries()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable("KeyLocalUserData", folder);
            using (var host = new ModulesHost())
            {
                HostFake<IRuntime>.New(out var runtime);
                host.Container.RegisterInstance(runtime);
                var storage = host.Module<IStorage, GarmeVan.Modules.Storage.Storage>();
                storage.Create("kept", JToken.FromObject("value"), permanent: true);
                storage.Create("session", JToken.FromObject(1));
                storage.Create("forever", JToken.FromObject(2), permanent: true, permanentEventAfterCleanup: true);
                Assert.All(Directory.GetFiles(Path.Combine(folder, "Storage")), f => Assert.DoesNotContain("value", File.ReadAllText(f)));
            }
            using (var host = new ModulesHost())
            {
                var runtimeFake = HostFake<IRuntime>.New(out var runtime);
                host.Container.RegisterInstance(runtime);
                var storage = host.Module<IStorage, GarmeVan.Modules.Storage.Storage>();
                Assert.Equal("value", storage.Find("kept").Value.ToString());
                Assert.Null(storage.Find("session"));
                runtimeFake.Raise("CacheClearStarted");
                Assert.Null(storage.Find("kept"));
                Assert.Equal(2, storage.Find("forever").Value.Value<int>());
            }
        }
    }
}
