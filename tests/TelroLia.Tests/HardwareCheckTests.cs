using System;
using TelroLia.Manager;
using Xunit;

namespace TelroLia.Tests
{
    public class HardwareCheckTests
    {
        /// <summary>
        /// Where WMI, the registry and kernel32 cannot be read, every check logs and fails instead
        /// of throwing, so the installer reports the first failed check.
        /// </summary>
        [Fact]
        public void ChecksFailWithoutThrowingWhereTheMachineCannotBeRead()
        {
            if (OperatingSystem.IsWindows())
            {
                return;
            }

            Assert.False(HardwareCheck.IsBRIVERIADevice());
            Assert.False(HardwareCheck.IsBRIVERIAManufacturer);
            Assert.False(HardwareCheck.CheckIsHdiCn());
            Assert.False(HardwareCheck.IsCPUX2Elite());
            Assert.False(HardwareCheck.CPUisN1_Series());
            Assert.False(HardwareCheck.CPUisSTRIXHALO());
            Assert.False(HardwareCheck.CheckRam(16));
            Assert.False(HardwareCheck.CheckGpu());
            Assert.False(HardwareCheck.CheckVram());
            Assert.False(HardwareCheck.CheckNvidiaDriver());
        }
    }
}
