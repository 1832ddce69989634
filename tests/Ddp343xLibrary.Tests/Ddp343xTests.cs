/*
 * Exercises Ddp343x against the in-memory bridge, where a write stores its data bytes under slave
 * and command, and a read returns them for the pending command or for the command one below, else
 * zeros. Most tests open the bridge, call Ddp343x and close it, then check the outputs, the bytes
 * held by the board, or the log. Seeding and inspection go through helpers that open and close the
 * bridge around a single access. xUnit builds a new class instance per test, so each test starts
 * with an empty board, unset pins and an empty log.
 */
using System;

using CypressLibrary;
using Ddp343xLibrary;
using Xunit;

namespace Ddp343xLibrary.Tests
{
    // Drives Ddp343x as MainWindow does: Open(0), call, Close(). The board's input is written
    // through the stand-in first.
    public class Ddp343xTests
    {
        CypressI2c mCypressI2c = new CypressI2c();
        CypressGpio mCypressGpio = new CypressGpio();
        Ddp343x mDdp343x;

        public Ddp343xTests()
        {
            mDdp343x = new Ddp343x(mCypressI2c, new CypressSpi(), mCypressGpio);
        }

        /// <summary>
        /// The first byte is the command and the rest are stored under it; opening here lets
        /// seeding run while the test's own window is closed.
        /// </summary>
        private void BoardWrite(byte address, params byte[] data)
        {
            mCypressI2c.Open(0);
            mCypressI2c.Write(address, data);
            mCypressI2c.Close();
        }

        /// <summary>
        /// A one-byte write only marks the command as pending, so the read returns what is stored
        /// under it or under the command one below.
        /// </summary>
        private byte[] BoardRead(byte address, byte command, int length)
        {
            byte[] data = new byte[length];
            mCypressI2c.Open(0);
            mCypressI2c.Write(address, new byte[] { command });
            mCypressI2c.Read(address, data);
            mCypressI2c.Close();
            return data;
        }

        private void PinSet(byte gpio, byte value)
        {
            mCypressGpio.Open(0);
            mCypressGpio.SetValue(gpio, value);
            mCypressGpio.Close();
        }

        [Fact]
        public void LedOnOffSetThenGetReadsBackEachChannel()
        {
            bool red, green, blue;
            Assert.Equal(0, mCypressI2c.Open(0));
            Assert.Equal(0, mDdp343x.SetLedOnOff(true, true, false));
            Assert.Equal(0, mDdp343x.GetLedOnOff(out red, out green, out blue));
            Assert.Equal(0, mCypressI2c.Close());
            Assert.True(red);
            Assert.True(green);
            Assert.False(blue);
            // Read opcode 0x53 answers from what was stored under 0x52, and the two log entries
            // are joined by a carriage return.
            Assert.Equal("W 1B: 52 03\rR 1B: 53 -> 03", mDdp343x.GetLog());
        }

        [Fact]
        public void LedCurrentSetThenGetKeepsRedGreenBlueOrder()
        {
            int red, green, blue;
            mCypressI2c.Open(0);
            // 300 and 1023 use both bytes of a channel, so a swapped byte order or channel shows
            // in the result.
            Assert.Equal(0, mDdp343x.SetLedCurrent(300, 2, 1023));
            Assert.Equal(0, mDdp343x.GetLedCurrent(out red, out green, out blue));
            mCypressI2c.Close();
            Assert.Equal(new[] { 300, 2, 1023 }, new[] { red, green, blue });
        }

        [Fact]
        public void FlashWritesLiveValueAndMcuDefault()
        {
            mCypressI2c.Open(0);
            Assert.Equal(0, mDdp343x.FlashLedOnOff(true));
            Assert.Equal(0, mDdp343x.FlashLedCurrent(100, 200, 300));
            Assert.Equal(0, mDdp343x.FlashFlip(0x06));
            mCypressI2c.Close();
            // 100, 200 and 300 packed low byte first: 64 00, C8 00, 2C 01.
            byte[] current = { 0x64, 0x00, 0xC8, 0x00, 0x2C, 0x01 };
            // Reads each write opcode directly at both the DLPC343x and MCU addresses to show that
            // both received identical bytes.
            foreach (byte address in new byte[] { 0x1B, 0x10 })
            {
                Assert.Equal(new byte[] { 0x07 }, BoardRead(address, 0x52, 1));
                Assert.Equal(current, BoardRead(address, 0x54, 6));
                Assert.Equal(new byte[] { 0x06 }, BoardRead(address, 0x14, 1));
            }
        }

        [Fact]
        public void ProjectorFlipSetThenGet()
        {
            byte flip;
            mCypressI2c.Open(0);
            Assert.Equal(0, mDdp343x.SetProjectorFlip(0x04));
            Assert.Equal(0, mDdp343x.GetProjectorFlip(out flip));
            mCypressI2c.Close();
            Assert.Equal(0x04, flip);
        }

        [Fact]
        public void PatternsSelectSourceAndSendTheirParameters()
        {
            mCypressI2c.Open(0);
            Assert.Equal(0, mDdp343x.SetInputSource(1));
            Assert.Equal(0, mDdp343x.SetTestPatterns(1));
            mCypressI2c.Close();
            Assert.Equal(new byte[] { 0x01 }, BoardRead(0x1B, 0x05, 1));
            Assert.Equal(new byte[] { 0x01, 0x70, 0x00, 0xFF, 0x00, 0x00 }, BoardRead(0x1B, 0x0B, 6));

            mCypressI2c.Open(0);
            Assert.Equal(0, mDdp343x.SetInputSource(0));
            // The second round overwrites the same commands, so the checks below see only the
            // checkerboard values.
            Assert.Equal(0, mDdp343x.SetTestPatterns(7));
            mCypressI2c.Close();
            Assert.Equal(new byte[] { 0x00 }, BoardRead(0x1B, 0x05, 1));
            Assert.Equal(new byte[] { 0x07, 0x70, 0x08, 0x00, 0x06, 0x00 }, BoardRead(0x1B, 0x0B, 6));
        }

        [Fact]
        public void StatusReadsWhatTheBoardHolds()
        {
            // Seeds 59 01 (345) for the temperature, the chip ID under 0xED, and a version whose
            // bytes 0 and 1 form 0x010A, that is 266.
            BoardWrite(0x1B, 0xD6, 0x59, 0x01);
            BoardWrite(0x1B, 0xED, 0xD3);
            BoardWrite(0x1B, 0xD9, 0x0A, 0x01, 0x02, 0x07);
            int temperature;
            byte chipId;
            string version;
            mCypressI2c.Open(0);
            Assert.Equal(0, mDdp343x.GetTemperature(out temperature));
            Assert.Equal(0, mDdp343x.GetPADId(out chipId));
            Assert.Equal(0, mDdp343x.GetFBVer(out version));
            mCypressI2c.Close();
            Assert.Equal(345, temperature);
            Assert.Equal(0xD3, chipId);
            Assert.Equal("7.2.266", version);
            // 0x00 under 0xEB shows that GetPADId wrote its register number before reading.
            Assert.Equal(new byte[] { 0x00 }, BoardRead(0x1B, 0xEB, 1));
        }

        /// <summary>
        /// With nothing under 0x92, a probe there reads zero and falls through to 0x8A; ID 0x50 has
        /// upper nibble 5 and gives type 1, while 0x30 gives type 2 and no measurement, so the
        /// seeded 34 12 is never read.
        /// </summary>
        [Theory]
        [InlineData(0x92, 0x04, 0xB4, 0)]
        [InlineData(0x8A, 0x50, 0xAC, 1)]
        [InlineData(0x8A, 0x30, 0xB4, 2)]
        public void LightFindsTheSensorAndReadsIt(byte idCommand, byte id, byte dataCommand, int expectedType)
        {
            BoardWrite(0x39, idCommand, id);
            BoardWrite(0x39, dataCommand, 0x34, 0x12);
            int light, sensorType, lightAgain;
            mCypressI2c.Open(0);
            Assert.Equal(0, mDdp343x.GetLight(out light, out sensorType));
            // Feeding the detected type back to the overload must measure the same value without
            // probing.
            Assert.Equal(0, mDdp343x.GetLight(out lightAgain, sensorType));
            mCypressI2c.Close();
            Assert.Equal(expectedType, sensorType);
            Assert.Equal(expectedType == 2 ? 0 : 0x1234, light);
            Assert.Equal(light, lightAgain);
        }

        [Fact]
        public void IdleModeSetThenGet()
        {
            byte idle, cur;
            mCypressI2c.Open(0);
            Assert.Equal(0, mDdp343x.IDLE_SET(0x01));
            // IDLE_SET stored one byte under 0x03, which the read of 0x04 falls back to, so cur is
            // left zero and only idle is checked.
            Assert.Equal(0, mDdp343x.IDLE_MODE_GET(out idle, out cur));
            mCypressI2c.Close();
            Assert.Equal(0x01, idle);
        }

        [Fact]
        public void ResetsSucceedOnAnOpenBridge()
        {
            mCypressI2c.Open(0);
            Assert.Equal(0, mDdp343x.SetI2CMODE(true));
            Assert.Equal(0, mDdp343x.SetI2CMODE(false));
            Assert.Equal(0, mDdp343x.ResetDevice());
            mCypressI2c.Close();
            // Once the bridge is closed, it rejects the reset with -14, the negated
            // CY_ERROR_INVALID_HANDLE.
            Assert.Equal(-14, mDdp343x.ResetDevice());
        }

        [Fact]
        public void ClosedBridgeReturnsFirstFailingCodeAndLogsIt()
        {
            // The bridge was never opened, so the DLPC343x write fails and the MCU write is never
            // sent, leaving one log line.
            int ret = mDdp343x.FlashLedCurrent(100, 100, 100);
            Assert.Equal("CY_ERROR_INVALID_HANDLE", Enum.GetName(typeof(Cypress.CY_RETURN_STATUS), -ret));
            Assert.Equal("W 1B: 54 64 00 64 00 64 00 ret -14", mDdp343x.GetLog());
            mDdp343x.ClearLog();
            byte value;
            Assert.Equal(-14, mDdp343x.GetHostIrq(out value));
            // A failed read is still logged, with the zero that the bridge assigned before
            // rejecting the call.
            Assert.Equal("GPIO 1 -> 0 ret -14", mDdp343x.GetLog());
        }

        [Fact]
        public void ProjectorPowerDrivesProjOnPin()
        {
            byte value;
            mCypressGpio.Open(0);
            Assert.Equal(0, mDdp343x.SetProjectorOnOff(true));
            mCypressGpio.GetValue(0, out value);
            Assert.Equal(1, value);
            Assert.Equal(0, mDdp343x.SetProjectorOnOff(false));
            mCypressGpio.GetValue(0, out value);
            Assert.Equal(0, value);
            mCypressGpio.Close();
        }

        [Fact]
        public void HostIrqAndMcuVersionReadTheirPins()
        {
            // Each pin holds a value of its own, so that a swapped pin fails.
            for (byte gpio = 0; gpio <= 5; gpio++)
                PinSet(gpio, (byte)(0x10 + gpio));
            byte hostIrq, bit0, bit1, bit2;
            mCypressGpio.Open(0);
            Assert.Equal(0, mDdp343x.GetHostIrq(out hostIrq));
            Assert.Equal(0, mDdp343x.GetMCUVerBit0(out bit0));
            Assert.Equal(0, mDdp343x.GetMCUVerBit1(out bit1));
            Assert.Equal(0, mDdp343x.GetMCUVerBit2(out bit2));
            mCypressGpio.Close();
            // Pins 1, 3, 4 and 5 hold 0x11, 0x13, 0x14 and 0x15, so each value confirms its
            // getter's pin.
            Assert.Equal(new byte[] { 0x11, 0x13, 0x14, 0x15 }, new[] { hostIrq, bit0, bit1, bit2 });
        }

        [Fact]
        public void GpioLedSetThenGet()
        {
            byte value;
            mCypressGpio.Open(0);
            Assert.Equal(0, mDdp343x.SetGpioLedOnOff(true));
            Assert.Equal(0, mDdp343x.GetGpioLedOnOff(out value));
            Assert.Equal(1, value);
            Assert.Equal(0, mDdp343x.SetGpioLedOnOff(false));
            Assert.Equal(0, mDdp343x.GetGpioLedOnOff(out value));
            Assert.Equal(0, value);
            mCypressGpio.Close();
        }
    }
}
