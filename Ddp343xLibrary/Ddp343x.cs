/*
 * Turns each board operation into one or two logged I2C or GPIO transactions on the bridge objects
 * given to the constructor; this class never opens or closes them. Writes send a command byte
 * followed by parameters. Reads send the command alone, then read a fixed-length reply that is
 * decoded as little-endian fields. The Flash methods write the same bytes to the DLPC343x and then
 * to the MCU, stopping at the first failure. Each transaction appends one line to a log that
 * accumulates until ClearLog and is returned by GetLog.
 */
using System;
using System.Collections.Generic;

using CypressLibrary;

namespace Ddp343xLibrary
{
    /// <summary>
    /// Board logic for the DLPC343x controller, the MCU and the light sensor over the Cypress
    /// bridge. Every call returns 0, or the negative code of the first failing bridge call.
    /// </summary>
    public class Ddp343x
    {
        /// <summary>
        /// I2C slave addresses passed to the bridge for the DLPC343x, the MCU and the light sensor.
        /// </summary>
        const byte DLPC_ADDRESS = 0x1B;
        const byte MCU_ADDRESS = 0x10;
        const byte LIGHT_ADDRESS = 0x39;

        const byte GPIO_PROJ_ON = 0;
        const byte GPIO_HOST_IRQ = 1;
        const byte GPIO_LED = 2;
        const byte GPIO_MCU_VER_BIT0 = 3;
        const byte GPIO_MCU_VER_BIT1 = 4;
        const byte GPIO_MCU_VER_BIT2 = 5;

        CypressI2c mCypressI2c;
        CypressSpi mCypressSpi;
        CypressGpio mCypressGpio;
        List<string> mLog = new List<string>();

        public Ddp343x(CypressI2c i2c, CypressSpi spi, CypressGpio gpio)
        {
            mCypressI2c = i2c;
            mCypressSpi = spi;
            mCypressGpio = gpio;
        }

        #region LOG
        public void ClearLog()
        {
            mLog.Clear();
        }

        public string GetLog()
        {
            // Entries are separated by a carriage return alone, with none after the last.
            return string.Join("\r", mLog);
        }

        private void AddLog(string line, int ret)
        {
            // The code is appended only when negative, e.g. "W 1B: 54 64 00 64 00 64 00 ret -14";
            // successful lines carry no code.
            mLog.Add(ret < 0 ? line + " ret " + ret : line);
        }
        #endregion

        #region Transactions
        private int WriteI2c(byte address, params byte[] data)
        {
            int ret = mCypressI2c.Write(address, data);
            // The whole buffer, command byte included, is logged as space-separated hex, e.g. "W
            // 1B: 52 03".
            AddLog(string.Format("W {0:X2}: {1}", address, BitConverter.ToString(data).Replace("-", " ")), ret);
            return ret;
        }

        /// <summary>
        /// Sends the command as its own write, then reads data.Length bytes into the caller's
        /// buffer. A failed write skips the read and leaves the buffer as it was; callers allocate
        /// it fresh, so their decoded outputs come out zero.
        /// </summary>
        private int ReadI2c(byte address, byte command, byte[] data)
        {
            string line = string.Format("R {0:X2}: {1:X2}", address, command);
            int ret = mCypressI2c.Write(address, new byte[] { command });
            if (ret >= 0)
            {
                ret = mCypressI2c.Read(address, data);
                if (ret >= 0)
                    line += " -> " + BitConverter.ToString(data).Replace("-", " ");
            }
            AddLog(line, ret);
            return ret;
        }

        private int SetGpio(byte gpio, byte value)
        {
            int ret = mCypressGpio.SetValue(gpio, value);
            AddLog(string.Format("GPIO {0} <- {1}", gpio, value), ret);
            return ret;
        }

        private int GetGpio(byte gpio, out byte value)
        {
            int ret = mCypressGpio.GetValue(gpio, out value);
            // Logged even on failure, with whatever GetValue assigned to the out value.
            AddLog(string.Format("GPIO {0} -> {1}", gpio, value), ret);
            return ret;
        }

        /// <summary>
        /// Packs each channel low byte first after the command; only the low 16 bits survive the
        /// casts, e.g. 300 becomes 2C 01 and 70000 becomes 70 11.
        /// </summary>
        private static byte[] CurrentBytes(byte command, int red, int green, int blue)
        {
            return new byte[] { command, (byte)red, (byte)(red >> 8), (byte)green, (byte)(green >> 8), (byte)blue, (byte)(blue >> 8) };
        }
        #endregion

        #region LED
        public int SetLedOnOff(bool red, bool green, bool blue)
        {
            // Bit 0 is red, bit 1 green, bit 2 blue, so red and green alone give 0x03.
            byte value = (byte)((red ? 1 : 0) | (green ? 2 : 0) | (blue ? 4 : 0));
            return WriteI2c(DLPC_ADDRESS, 0x52, value);
        }

        public int GetLedOnOff(out bool red, out bool green, out bool blue)
        {
            byte[] data = new byte[1];
            // A failed read leaves the buffer zero, so all three outputs report off alongside the
            // negative code.
            int ret = ReadI2c(DLPC_ADDRESS, 0x53, data);
            red = (data[0] & 1) != 0;
            green = (data[0] & 2) != 0;
            blue = (data[0] & 4) != 0;
            return ret;
        }

        // Sets the live state and the MCU's power-on default.
        public int FlashLedOnOff(bool on)
        {
            // All three channels move together; 0x07 sets the red, green and blue bits used by
            // SetLedOnOff.
            byte value = (byte)(on ? 0x07 : 0x00);
            int ret = WriteI2c(DLPC_ADDRESS, 0x52, value);
            if (ret < 0)
                return ret;
            return WriteI2c(MCU_ADDRESS, 0x52, value);
        }

        public int SetLedCurrent(int red, int green, int blue)
        {
            return WriteI2c(DLPC_ADDRESS, CurrentBytes(0x54, red, green, blue));
        }

        public int GetLedCurrent(out int red, out int green, out int blue)
        {
            byte[] data = new byte[6];
            int ret = ReadI2c(DLPC_ADDRESS, 0x55, data);
            red = data[0] | (data[1] << 8);
            green = data[2] | (data[3] << 8);
            blue = data[4] | (data[5] << 8);
            return ret;
        }

        public int FlashLedCurrent(int red, int green, int blue)
        {
            // One array goes to both devices, so the MCU receives exactly the bytes the DLPC343x
            // did.
            byte[] data = CurrentBytes(0x54, red, green, blue);
            int ret = WriteI2c(DLPC_ADDRESS, data);
            if (ret < 0)
                return ret;
            return WriteI2c(MCU_ADDRESS, data);
        }
        #endregion

        #region Flip and Pattern
        public int SetProjectorFlip(byte flip)
        {
            return WriteI2c(DLPC_ADDRESS, 0x14, flip);
        }

        public int GetProjectorFlip(out byte flip)
        {
            byte[] data = new byte[1];
            int ret = ReadI2c(DLPC_ADDRESS, 0x15, data);
            flip = data[0];
            return ret;
        }

        public int FlashFlip(byte flip)
        {
            int ret = WriteI2c(DLPC_ADDRESS, 0x14, flip);
            if (ret < 0)
                return ret;
            return WriteI2c(MCU_ADDRESS, 0x14, flip);
        }

        public int SetInputSource(byte inSrc)
        {
            return WriteI2c(DLPC_ADDRESS, 0x05, inSrc);
        }

        // 1 is the ramp, 7 the checkerboard; other selections send zero parameters.
        public int SetTestPatterns(byte patternSel)
        {
            // Four zero bytes, which is what every selection other than 1 and 7 sends.
            byte[] parameters = new byte[4];
            if (patternSel == 1)
                parameters = new byte[] { 0x00, 0xFF, 0x00, 0x00 };
            else if (patternSel == 7)
                parameters = new byte[] { 0x08, 0x00, 0x06, 0x00 };
            // Frame is selection, a fixed 0x70, then the four parameters, e.g. selection 7 sends
            // 0B 07 70 08 00 06 00.
            return WriteI2c(DLPC_ADDRESS, 0x0B, patternSel, 0x70, parameters[0], parameters[1], parameters[2], parameters[3]);
        }
        #endregion

        #region Status
        // Tenths of a degree C.
        public int GetTemperature(out int temperature)
        {
            byte[] data = new byte[2];
            int ret = ReadI2c(DLPC_ADDRESS, 0xD6, data);
            // The cast to short sign-extends the reading, e.g. 59 01 gives 345, that is 34.5
            // degrees, and FF FF gives -1.
            temperature = (short)(data[0] | (data[1] << 8));
            return ret;
        }

        public int GetFBVer(out string version)
        {
            byte[] data = new byte[4];
            int ret = ReadI2c(DLPC_ADDRESS, 0xD9, data);
            // Reply bytes 3 and 2 become the first two fields and bytes 0 and 1 a little-endian
            // third, e.g. 0A 01 02 07 gives "7.2.266".
            version = string.Format("{0}.{1}.{2}", data[3], data[2], data[0] | (data[1] << 8));
            return ret;
        }

        // Reads PAD register 0, the chip ID.
        public int GetPADId(out byte chipId)
        {
            chipId = 0;
            // The register number must be written before the read; if this fails, chipId stays 0
            // and no read is attempted.
            int ret = WriteI2c(DLPC_ADDRESS, 0xEB, 0x00);
            if (ret < 0)
                return ret;
            byte[] data = new byte[1];
            ret = ReadI2c(DLPC_ADDRESS, 0xED, data);
            chipId = data[0];
            return ret;
        }

        public int IDLE_SET(byte mode)
        {
            return WriteI2c(DLPC_ADDRESS, 0x03, mode);
        }

        public int IDLE_MODE_GET(out byte idle, out byte cur)
        {
            byte[] data = new byte[2];
            int ret = ReadI2c(DLPC_ADDRESS, 0x04, data);
            idle = data[0];
            cur = data[1];
            return ret;
        }
        #endregion

        #region Light
        // Finds the sensor (0 TSL25715, 1 TSL2561, 2 none) and reads it.
        public int GetLight(out int light, out int sensorType)
        {
            light = 0;
            byte[] id = new byte[1];
            // Any bus failure here or on the second probe reports type 2 with the negative code.
            int ret = ReadI2c(LIGHT_ADDRESS, 0x92, id);
            if (ret < 0)
            {
                sensorType = 2;
                return ret;
            }
            if (id[0] == 0x04)
            {
                sensorType = 0;
            }
            else
            {
                // Only the upper nibble of this second ID is compared, e.g. 0x50 gives 5 and type
                // 1, while 0x30 gives type 2.
                ret = ReadI2c(LIGHT_ADDRESS, 0x8A, id);
                if (ret < 0)
                {
                    sensorType = 2;
                    return ret;
                }
                sensorType = ((id[0] >> 4) == 0x5) ? 1 : 2;
            }
            // Measurement lives in the overload below, so a caller that keeps sensorType can skip
            // the probes later.
            return GetLight(out light, sensorType);
        }

        public int GetLight(out int light, int sensorType)
        {
            light = 0;
            // Type 2 or any other value returns success with light 0 and no bus traffic.
            if (sensorType != 0 && sensorType != 1)
                return 0;
            int ret = WriteI2c(LIGHT_ADDRESS, 0x80, 0x03);
            if (ret < 0)
                return ret;
            byte[] data = new byte[2];
            // The two types read their count from different commands, low byte first, e.g. 34 12
            // gives 0x1234.
            ret = ReadI2c(LIGHT_ADDRESS, (byte)(sensorType == 0 ? 0xB4 : 0xAC), data);
            light = data[0] | (data[1] << 8);
            return ret;
        }
        #endregion

        #region Reset
        // true resets the write side, false the read side.
        public int SetI2CMODE(bool mode)
        {
            int ret = mCypressI2c.Reset(mode);
            AddLog("I2C Reset " + (mode ? "write" : "read"), ret);
            return ret;
        }

        public int ResetDevice()
        {
            int ret = mCypressI2c.ResetDevice();
            AddLog("I2C ResetDevice", ret);
            return ret;
        }
        #endregion

        #region GPIO
        public int SetProjectorOnOff(bool on)
        {
            return SetGpio(GPIO_PROJ_ON, (byte)(on ? 1 : 0));
        }

        public int GetHostIrq(out byte value)
        {
            return GetGpio(GPIO_HOST_IRQ, out value);
        }

        public int SetGpioLedOnOff(bool on)
        {
            return SetGpio(GPIO_LED, (byte)(on ? 1 : 0));
        }

        public int GetGpioLedOnOff(out byte value)
        {
            return GetGpio(GPIO_LED, out value);
        }

        public int GetMCUVerBit0(out byte value)
        {
            return GetGpio(GPIO_MCU_VER_BIT0, out value);
        }

        public int GetMCUVerBit1(out byte value)
        {
            return GetGpio(GPIO_MCU_VER_BIT1, out value);
        }

        public int GetMCUVerBit2(out byte value)
        {
            return GetGpio(GPIO_MCU_VER_BIT2, out value);
        }
        #endregion
    }
}
