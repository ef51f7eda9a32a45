/*
 * Base for commands that hold sent packets, received bytes and variable bindings. CopyTo
 * deep-copies the four collections into a target, appending to whatever the target already holds,
 * and Dispose empties them.
 */
using System;
using System.Collections.Generic;

namespace I2C_ScriptEngine
{
    public abstract class CommandInfoVars : CmdInfo, IDisposable
    {
        public List<int> ListOfActiveVars = new List<int>();
        public List<VarParams> VarParams = new List<VarParams>();
        public List<dataInSettings> dataIn = new List<dataInSettings>();
        /// <summary>
        /// Null until a subclass or a table builder allocates it; CopyTo reads its Length, so it
        /// must be set before cloning.
        /// </summary>
        public byte[] dataOut = null;

        protected override void CopyTo(ref CmdInfo cmdInfo)
        {
            base.CopyTo(ref cmdInfo);
            CommandInfoVars c = cmdInfo as CommandInfoVars;
            // Each packet gets a new dataInSettings and a new byte array, so editing the copy's
            // packets leaves this command unchanged.
            for (int i = 0; i < dataIn.Count; i++)
            {
                c.dataIn.Add(new dataInSettings());
                c.dataIn[c.dataIn.Count - 1].delay = dataIn[i].delay;
                c.dataIn[c.dataIn.Count - 1].mode = dataIn[i].mode;
                c.dataIn[c.dataIn.Count - 1].dataIn = new byte[dataIn[i].dataIn.Length];
                for (int j = 0; j < dataIn[i].dataIn.Length; j++)
                {
                    c.dataIn[c.dataIn.Count - 1].dataIn[j] = dataIn[i].dataIn[j];
                }
            }
            for (int i = 0; i < ListOfActiveVars.Count; i++)
            {
                c.ListOfActiveVars.Add(ListOfActiveVars[i]);
            }

            c.dataOut = new byte[dataOut.Length];
            for (int i = 0; i < dataOut.Length; i++)
            {
                c.dataOut[i] = dataOut[i];
            }
            
            // Each VarParams entry is copied field by field into a new object rather than shared.
            for (int i = 0; i < this.VarParams.Count; i++)
            {
                c.VarParams.Add(new VarParams());
                c.VarParams[c.VarParams.Count - 1].ByteIndex = this.VarParams[i].ByteIndex;
                c.VarParams[c.VarParams.Count - 1].VarIndex = this.VarParams[i].VarIndex;
                c.VarParams[c.VarParams.Count - 1].VarPos = this.VarParams[i].VarPos;
            }
        }
        /// <summary>
        /// The base accepts every transaction; subclasses may check dataOut.
        /// </summary>
        public virtual bool IsTransactionValid()
        {
            return true;
        }
        public void Dispose()
        {
            VarParams.Clear();
            ListOfActiveVars.Clear();
            dataIn.Clear();
            dataOut = null;
        }
    }
}
