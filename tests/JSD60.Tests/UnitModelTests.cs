using System.Reflection;
using System.Threading;
using JSD60Lib.Model;
using Xunit;

namespace JSD60.Tests
{
    public class ConfigBackupTests
    {
        /// <summary>
        /// The backup worker runs longer than one 2000 ms wait slice. BackupWaitToComplete must
        /// return only after the worker has signalled completion, as BackupToSDCard leaves the
        /// events once the worker has started.
        /// </summary>
        [Fact]
        public void WaitReturnsOnlyAfterTheBackupCompletes()
        {
            Config config = new Config();
            AutoResetEvent complete = new AutoResetEvent(false);
            typeof(Config).GetField("_backupStart", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(config, new AutoResetEvent(false));
            typeof(Config).GetField("_backupComplete", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(config, complete);
            bool done = false;
            Thread worker = new Thread(() =>
            {
                Thread.Sleep(3000);
                Volatile.Write(ref done, true);
                complete.Set();
            });
            worker.Start();

            config.BackupWaitToComplete();

            Assert.True(Volatile.Read(ref done));
            worker.Join();
        }
    }
}
