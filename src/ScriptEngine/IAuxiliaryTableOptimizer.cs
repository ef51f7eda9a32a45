/*
 * Declares an optimizer for a list of CmdInfo entries, with settable port, port name, protocol and
 * on/off state.
 */
using System;
using System.Collections.Generic;
using PortLibrary;
using I2C_ScriptEngine;

namespace ScriptEngine
{
    public interface IAuxiliaryTableOptimizer
    {
        void DoOptimization(Boolean state);

        void SetPortName(String PortName);

        void SetProtocol(enum_Interfaces Protocol);

        enum_Interfaces GetProtocol();

        String GetPortName();

        Boolean GetOptimizationState();

        /// <summary>
        /// The list is passed by ref, so it may be replaced.
        /// </summary>
        Boolean OptimizeTable(ref List<CmdInfo> AuxTable);

        void SetPort(IPort pp);
    }
}
