/*
 * Rewrites a command table before it runs, but only when optimization is enabled. OptimizeTable
 * picks a routine from the prefix of the port name. The working routine looks for an I2C command
 * followed by another I2C command whose first packet has mode bit 0x04. It merges each such pair
 * into one CommandInfoI2C_MP3 and clones every other command into a new list. The port name must
 * be set before OptimizeTable, and merged commands take the port stored by SetPort.
 */
using System;
using System.Collections.Generic;
using PortLibrary;
using I2C_ScriptEngine;

namespace ScriptEngine
{
    public class AuxiliaryTableOptimizer : IAuxiliaryTableOptimizer
    {
        /// <summary>
        /// Set by DoOptimization; while false, OptimizeTable leaves tables untouched.
        /// </summary>
        bool state;
        string PortName;
        enum_Interfaces Protocol;
        /// <summary>
        /// Rebuilt on each ProcessTableMP3 call and handed back through the caller's AuxTable
        /// reference.
        /// </summary>
        List<CmdInfo> PostAuxTable;
        IPort m_port;
        public void DoOptimization(bool state)
        {
            this.state = state;
        }
        public void SetPortName(string PortName)
        {
            this.PortName = PortName;
        }
        public string GetPortName()
        {
            return PortName;
        }
        public void SetProtocol(enum_Interfaces Protocol)
        {
            this.Protocol = Protocol;
        }
        public enum_Interfaces GetProtocol()
        {
            return Protocol;
        }
        public bool GetOptimizationState()
        {
            return state;
        }
        /// <summary>
        /// Returns false without touching the table when optimization is off. Otherwise it returns
        /// true, even when no prefix matched and the table stays as it was.
        /// </summary>
        public bool OptimizeTable(ref List<CmdInfo> AuxTable)
        {
            if(state == false)
            {
                return false;
            }
            if (GetPortName().StartsWith("MiniProg3") == true)
            {
                ProcessTableMP3(ref AuxTable);
            }
            else if (GetPortName().StartsWith("Bridge") == true)
            {
                ProcessTableI2CBridge(ref AuxTable);
            }

            return true;
        }
        public void SetPort(IPort port)
        {
            m_port = port;
        }
        /// <summary>
        /// Builds the merged packet from parts of L1 and L2 data bytes. RestartPos = L1, and the
        /// packet holds L1 + L2 + 3 bytes: address1, the first data, address2 at RestartPos + 1,
        /// the second data, then RestartPos as the last byte. dataOut is one byte shorter, matching
        /// the packet without that trailing byte. Example: L1 = 1 and L2 = 2 give RestartPos 1, a
        /// 6-byte packet and a 5-byte dataOut.
        /// </summary>
        void GenerateCmdIIC_MP3(ref CommandInfoI2C cmdInfoI2C1, ref CommandInfoI2C cmdInfoI2C2, ref CommandInfoI2C_MP3 cmdInfoI2C_MP3)
        {
            cmdInfoI2C_MP3.SetPP(m_port);
            cmdInfoI2C_MP3.Address1 = cmdInfoI2C1.Address;
            cmdInfoI2C_MP3.Address2 = cmdInfoI2C2.Address;
            cmdInfoI2C_MP3.Mode1 = cmdInfoI2C1.Mode;
            cmdInfoI2C_MP3.Mode2 = cmdInfoI2C2.Mode;
            // mode1 and mode2 come from the last packet of each part, while the read bit of each
            // address byte below comes from the first packet.
            cmdInfoI2C_MP3.mode1 = cmdInfoI2C1.dataIn[cmdInfoI2C1.dataIn.Count - 1].mode;
            cmdInfoI2C_MP3.mode2 = cmdInfoI2C2.dataIn[cmdInfoI2C2.dataIn.Count - 1].mode;
            cmdInfoI2C_MP3.NewLine1 = cmdInfoI2C1.NewLine;
            cmdInfoI2C_MP3.NewLine2 = cmdInfoI2C2.NewLine;
            // The merged command's own NewLine follows the second part.
            cmdInfoI2C_MP3.NewLine = cmdInfoI2C2.NewLine;

            int index = 2;
            int l1 = cmdInfoI2C1.dataIn.Count;
            int l2 = cmdInfoI2C2.dataIn.Count;
            
            for (int i = 0; i < l1; i++)
            {
                index += cmdInfoI2C1.dataIn[i].dataIn.Length;
            }
            cmdInfoI2C_MP3.RestartPos = index - 1 - 1;
            for (int i = 0; i < l2; i++)
            {
                index += cmdInfoI2C2.dataIn[i].dataIn.Length;
            }
            index += 1;

            cmdInfoI2C_MP3.dataIn.Add(new dataInSettings());
            cmdInfoI2C_MP3.dataIn[cmdInfoI2C_MP3.dataIn.Count - 1].dataIn = new byte[index];
            // RestartPos is stored as a byte, so values above 255 wrap.
            cmdInfoI2C_MP3.dataIn[cmdInfoI2C_MP3.dataIn.Count - 1].dataIn[index - 1] = (byte)cmdInfoI2C_MP3.RestartPos;

            byte[] data = cmdInfoI2C_MP3.dataIn[cmdInfoI2C_MP3.dataIn.Count - 1].dataIn;
            
            // fill first part of table
            int k = 0; 
            if ((cmdInfoI2C1.dataIn[0].mode & 0x01) == 0x01)
            {
                // The address moves into bits 7..1, with bit 0 as the read flag: 0x50 gives 0xA1
                // for a read and 0xA0 for a write.
                data[0] = (byte)((cmdInfoI2C1.Address << 1) | 0x01);
            }
            else
            {
                data[0] = (byte)((cmdInfoI2C1.Address << 1) & 0xFE);
            }
            k++;

            for (int j = 0; j < l1; j++)
            {
                for (int i = 0; i < cmdInfoI2C1.dataIn[j].dataIn.Length; i++)
                {

                    data[k] = cmdInfoI2C1.dataIn[j].dataIn[i];
                    k++;
                }
            }
            
            //fill second part of table
            if ((cmdInfoI2C2.dataIn[0].mode & 0x01) == 0x01)
            {
                data[k] = (byte)((cmdInfoI2C2.Address << 1) | 0x01);
            }
            else
            {
                data[k] = (byte)((cmdInfoI2C2.Address << 1) & 0xFE);
            }
            k++;

            for (int j = 0; j < l2; j++)
            {
                for (int i = 0; i < cmdInfoI2C2.dataIn[j].dataIn.Length; i++)
                {
                    data[k] = cmdInfoI2C2.dataIn[j].dataIn[i];
                    k++;
                }
            }
            // No pause after the merged transfer; the packet takes the mode of the second part's
            // first packet, which carries the 0x04 bit that triggered the merge.
            cmdInfoI2C_MP3.dataIn[cmdInfoI2C_MP3.dataIn.Count - 1].delay = -1;
            cmdInfoI2C_MP3.dataIn[cmdInfoI2C_MP3.dataIn.Count - 1].mode = cmdInfoI2C2.dataIn[0].mode;

            cmdInfoI2C_MP3.dataOut = new byte[index - 1];

            // Exactly one part with active variables uses the single-source mapping; when both
            // parts or neither have them, the two-part merge is used.
            if ((cmdInfoI2C1.ListOfActiveVars.Count != 0 && cmdInfoI2C2.ListOfActiveVars.Count == 0)
                || (cmdInfoI2C2.ListOfActiveVars.Count != 0 && cmdInfoI2C1.ListOfActiveVars.Count == 0))
            {
                CreateVariablesForOneRead(cmdInfoI2C1, cmdInfoI2C2, ref cmdInfoI2C_MP3);
            }
            else
            {
                CreateVariablesForTwoRead(cmdInfoI2C1, cmdInfoI2C2, ref cmdInfoI2C_MP3);
            }
        }
        /// <summary>
        /// Takes variables from one part: the first if its first packet reads, else the second if
        /// it reads, else the first with its active list cleared. That clear changes the source
        /// command in the original table. Positions from the second part are shifted by RestartPos
        /// + 1, so VarPos 1 with RestartPos 1 becomes 3.
        /// </summary>
        void CreateVariablesForOneRead(CommandInfoI2C cmdInfoI2C1, CommandInfoI2C cmdInfoI2C2,  ref CommandInfoI2C_MP3 cmdInfoI2C_MP3)
        {
            CommandInfoI2C cmdInfoI2C;
            bool bOffsetPos = false;
            int position = 0;
            if ((cmdInfoI2C1.dataIn[0].mode & 0x01) == 0x01)
            {
                cmdInfoI2C = cmdInfoI2C1;
            }
            else if ((cmdInfoI2C2.dataIn[0].mode & 0x01) == 0x01)
            {
                cmdInfoI2C = cmdInfoI2C2;
                bOffsetPos = true;
            }
            else
            {
                cmdInfoI2C = cmdInfoI2C1;
                cmdInfoI2C.ListOfActiveVars.Clear();
            }
            for (int i = 0; i < cmdInfoI2C.ListOfActiveVars.Count; i++)
            {
                cmdInfoI2C_MP3.ListOfActiveVars.Add(cmdInfoI2C.ListOfActiveVars[i]);
            }

            for (int i = 0; i < cmdInfoI2C.VarParams.Count; i++)
            {
                cmdInfoI2C_MP3.VarParams.Add(new VarParams());
                cmdInfoI2C_MP3.VarParams[i].ByteIndex = cmdInfoI2C.VarParams[i].ByteIndex;
                cmdInfoI2C_MP3.VarParams[i].VarIndex = cmdInfoI2C.VarParams[i].VarIndex;
                if (bOffsetPos == true)
                {
                    position = cmdInfoI2C_MP3.RestartPos + 1 + cmdInfoI2C.VarParams[i].VarPos;
                }
                else
                {
                    position = cmdInfoI2C.VarParams[i].VarPos;
                }
                cmdInfoI2C_MP3.VarParams[i].VarPos = position;
            }
        }
        /// <summary>
        /// The second part's bindings are copied first, with positions shifted by RestartPos + 1.
        /// First-part bindings for variables the second part does not bind are then inserted at the
        /// front in their original order, so the second part wins when both bind the same variable.
        /// </summary>
        void CreateVariablesForTwoRead(CommandInfoI2C cmdInfoI2C1, CommandInfoI2C cmdInfoI2C2, ref CommandInfoI2C_MP3 cmdInfoI2C_MP3)
        {
            for (int i = 0; i < cmdInfoI2C2.VarParams.Count; i++)
            {
                cmdInfoI2C_MP3.VarParams.Add(new VarParams());
                cmdInfoI2C_MP3.VarParams[i].ByteIndex = cmdInfoI2C2.VarParams[i].ByteIndex;
                cmdInfoI2C_MP3.VarParams[i].VarIndex = cmdInfoI2C2.VarParams[i].VarIndex;
                cmdInfoI2C_MP3.VarParams[i].VarPos = (cmdInfoI2C2.VarParams[i].VarPos + 1 + cmdInfoI2C_MP3.RestartPos);
            }
            int index = 0;
            for (int i = 0; i < cmdInfoI2C1.VarParams.Count; i++)
            {
                if (IsVariableIndexInParams(cmdInfoI2C2, cmdInfoI2C1.VarParams[i].VarIndex) == false)
                {
                    cmdInfoI2C_MP3.VarParams.Insert(index, new VarParams());
                    cmdInfoI2C_MP3.VarParams[index].ByteIndex = cmdInfoI2C1.VarParams[i].ByteIndex;
                    cmdInfoI2C_MP3.VarParams[index].VarIndex = cmdInfoI2C1.VarParams[i].VarIndex;
                    cmdInfoI2C_MP3.VarParams[index].VarPos = cmdInfoI2C1.VarParams[i].VarPos;
                    index++;
                }
            }
            for (int i = 0; i < cmdInfoI2C2.ListOfActiveVars.Count; i++)
            {
                cmdInfoI2C_MP3.ListOfActiveVars.Add(cmdInfoI2C2.ListOfActiveVars[i]);
            }

            index = 0;
            // Each first-part active variable missing from the second part is inserted at its own
            // position in the first list: first [a,b,c] and second [b] give [a,b,c].
            for (int i = 0; i < cmdInfoI2C1.ListOfActiveVars.Count; i++)
            {
                if (IsVarIndexInListOfActiveVars(cmdInfoI2C2, cmdInfoI2C1.ListOfActiveVars[i]) == false)
                {
                    cmdInfoI2C_MP3.ListOfActiveVars.Insert(index, cmdInfoI2C1.ListOfActiveVars[i]);
                }
                index++;
            }
        }
        /// <summary>
        /// Linear search of the bindings by variable index.
        /// </summary>
        bool IsVariableIndexInParams(CommandInfoI2C cmdInfoI2C, int index)
        {
            for (int i = 0; i < cmdInfoI2C.VarParams.Count; i++)
            {
                if (cmdInfoI2C.VarParams[i].VarIndex == index)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Linear search of the active-variable list.
        /// </summary>
        bool IsVarIndexInListOfActiveVars(CommandInfoI2C cmdInfoI2C, int index)
        {
            for (int i = 0; i < cmdInfoI2C.ListOfActiveVars.Count; i++)
            {
                if (cmdInfoI2C.ListOfActiveVars[i] == index)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a new list and replaces the caller's reference with it; commands of type cmdIIC
        /// are cast to CommandInfoI2C here.
        /// </summary>
        bool ProcessTableMP3(ref List<CmdInfo> AuxTable)
        {
            PostAuxTable = new List<CmdInfo>();
            for (int i = 0; i < AuxTable.Count; i++)
            {
                // The i + 1 bound check comes before AuxTable[i + 1], and short-circuit evaluation
                // keeps the last entry from reading past the end.
                if ((AuxTable[i].GetCmdType() == enumCmdType.cmdIIC) &&
                    (i + 1 < AuxTable.Count) && (AuxTable[i + 1].GetCmdType() == enumCmdType.cmdIIC)
                    && (((AuxTable[i + 1] as CommandInfoI2C).dataIn[0].mode & 0x04) == 0x04))
                {
                    PostAuxTable.Add(new CommandInfoI2C_MP3());
                    CommandInfoI2C_MP3 cmdInfoI2C_MP3 = PostAuxTable[PostAuxTable.Count - 1] as CommandInfoI2C_MP3;
                    CommandInfoI2C cmdInfoI2C1 = AuxTable[i] as CommandInfoI2C;
                    CommandInfoI2C cmdInfoI2C2 = AuxTable[i + 1] as CommandInfoI2C;
                    GenerateCmdIIC_MP3(ref cmdInfoI2C1, ref cmdInfoI2C2, ref cmdInfoI2C_MP3);
                    // Skips the second command of the pair so it is not cloned as well.
                    i++;
                }
                else
                {
                    CmdInfo _cmdInfo;
                    // Commands that are not merged are cloned, so the new table shares no command
                    // objects with the old one.
                    AuxTable[i].Clone(out _cmdInfo);
                    PostAuxTable.Add(_cmdInfo);
                }
            }
            AuxTable = PostAuxTable;
            return true;
        }
        /// <summary>
        /// Returns true and leaves the table unchanged.
        /// </summary>
        bool ProcessTableI2CBridge(ref List<CmdInfo> AuxTable)
        {
            return true;
        }
    }
}
