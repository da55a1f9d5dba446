// Stand-in for the driver itself (a device, not rebuilt): memory banks as bytes behind
// ICommunicationManager. Only the node of its own address answers. A bank is locked until it
// is unlocked, and a write to a locked bank is refused. The banks can be loaded from and saved
// to a text file, one line a bank: the bank number, a space, then its bytes in hex.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommLayer;
using CommLayerInterface;
using NetworkLayout;

namespace Driver
{
    public class SimulatedDriver : ICommunicationManager
    {
        #region >> Fields
        private readonly HashSet<ushort> _unlockedBanks = new HashSet<ushort>();
        #endregion

        #region >> Constructors
        public SimulatedDriver(int address)
        {
            this.Address = address;
        }
        #endregion

        #region >> Properties
        public int Address { get; }

        /// <summary>
        /// The bytes of each bank by its number.
        /// </summary>
        public SortedDictionary<ushort, byte[]> Banks { get; } = new SortedDictionary<ushort, byte[]>();
        #endregion

        #region >> Methods
        public bool IsLocked(ushort bank)
        {
            return !_unlockedBanks.Contains(bank);
        }

        public static SimulatedDriver Load(string path, int address)
        {
            var driver = new SimulatedDriver(address);
            foreach (var line in File.ReadAllLines(path).Where(line => line.Trim().Length > 0))
            {
                var fields = line.Trim().Split(' ', 2);
                driver.Banks[ushort.Parse(fields[0])] = Convert.FromHexString(fields.Length > 1 ? fields[1].Replace(" ", string.Empty) : string.Empty);
            }
            return driver;
        }

        public void Save(string path)
        {
            File.WriteAllLines(path, Banks.Select(bank => bank.Key + " " + Convert.ToHexString(bank.Value)));
        }

        public CommunicationMessage ReadMemoryBank(NetworkNode node, ushort bank, int length, int startAddress)
        {
            if (!Answers(node, bank) || startAddress < 0 || startAddress + length > Banks[bank].Length)
            {
                return null;
            }
            return new CommunicationMessage(Banks[bank].Skip(startAddress).Take(length).ToArray());
        }

        public bool? UnlockMemoryBank(NetworkNode node, ushort bank)
        {
            if (!Answers(node, bank))
            {
                return null;
            }
            _unlockedBanks.Add(bank);
            return true;
        }

        public bool? WriteMemoryBank(NetworkNode node, ushort bank, int length, byte[] values)
        {
            if (!Answers(node, bank))
            {
                return null;
            }
            if (IsLocked(bank) || length > values.Length || length > Banks[bank].Length)
            {
                return false;
            }
            Array.Copy(values, Banks[bank], length);
            return true;
        }

        public bool? LockMemoryBank(NetworkNode node, ushort bank)
        {
            if (!Answers(node, bank))
            {
                return null;
            }
            _unlockedBanks.Remove(bank);
            return true;
        }

        /// <summary>
        /// Requests to another address, or for a bank the driver does not have, get no reply.
        /// </summary>
        private bool Answers(NetworkNode node, ushort bank)
        {
            return node != null && node.Address == Address && Banks.ContainsKey(bank);
        }
        #endregion
    }
}
