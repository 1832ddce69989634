// Stand-in for the Cypress USB-Serial bridge (I2C and GPIO) and the projector board behind it.
// The board is plain memory per instance: a write stores its data bytes under (slave, command),
// a read answers what was stored under its command, or under the command below it (a DLPC343x
// read opcode is its write opcode + 1), else zeros. GPIO pins hold what was set. A caller gives
// the board its sensor values by writing them first.
using System;
using System.Collections.Generic;

namespace CypressLibrary
{
    public class Cypress
    {
        public enum CY_RETURN_STATUS
        {
            CY_SUCCESS = 0,
            CY_ERROR_INVALID_HANDLE = 14,
        }
    }

    public class CypressI2c
    {
        bool mIsOpen;
        Dictionary<byte, byte> mPending = new Dictionary<byte, byte>();
        Dictionary<int, byte[]> mMemory = new Dictionary<int, byte[]>();

        public int Open(byte deviceNumber)
        {
            mIsOpen = true;
            return 0;
        }

        public int Close()
        {
            if (!mIsOpen)
                return -(int)Cypress.CY_RETURN_STATUS.CY_ERROR_INVALID_HANDLE;
            mIsOpen = false;
            return 0;
        }

        public int Write(byte slaveAddress, byte[] data)
        {
            if (!mIsOpen)
                return -(int)Cypress.CY_RETURN_STATUS.CY_ERROR_INVALID_HANDLE;
            mPending[slaveAddress] = data[0];
            if (data.Length > 1)
            {
                byte[] stored = new byte[data.Length - 1];
                Array.Copy(data, 1, stored, 0, stored.Length);
                mMemory[(slaveAddress << 8) | data[0]] = stored;
            }
            return 0;
        }

        public int Read(byte slaveAddress, byte[] data)
        {
            if (!mIsOpen)
                return -(int)Cypress.CY_RETURN_STATUS.CY_ERROR_INVALID_HANDLE;
            Array.Clear(data, 0, data.Length);
            byte cmd;
            if (!mPending.TryGetValue(slaveAddress, out cmd))
                return 0;
            byte[] stored;
            if (mMemory.TryGetValue((slaveAddress << 8) | cmd, out stored) || (cmd > 0 && mMemory.TryGetValue((slaveAddress << 8) | (cmd - 1), out stored)))
                Array.Copy(stored, data, Math.Min(stored.Length, data.Length));
            return 0;
        }

        // true resets the write side, false the read side; both drop pending commands.
        public int Reset(bool resetMode)
        {
            return ResetDevice();
        }

        public int ResetDevice()
        {
            if (!mIsOpen)
                return -(int)Cypress.CY_RETURN_STATUS.CY_ERROR_INVALID_HANDLE;
            mPending.Clear();
            return 0;
        }
    }

    public class CypressSpi
    {
    }

    public class CypressGpio
    {
        bool mIsOpen;
        Dictionary<byte, byte> mPins = new Dictionary<byte, byte>();

        public int Open(byte deviceNumber)
        {
            mIsOpen = true;
            return 0;
        }

        public int Close()
        {
            if (!mIsOpen)
                return -(int)Cypress.CY_RETURN_STATUS.CY_ERROR_INVALID_HANDLE;
            mIsOpen = false;
            return 0;
        }

        public int SetValue(byte gpio, byte value)
        {
            if (!mIsOpen)
                return -(int)Cypress.CY_RETURN_STATUS.CY_ERROR_INVALID_HANDLE;
            mPins[gpio] = value;
            return 0;
        }

        public int GetValue(byte gpio, out byte value)
        {
            value = 0;
            if (!mIsOpen)
                return -(int)Cypress.CY_RETURN_STATUS.CY_ERROR_INVALID_HANDLE;
            mPins.TryGetValue(gpio, out value);
            return 0;
        }
    }
}
