/*
 * Declares the arguments needed to create a script executor and the generic factory delegate that
 * takes them. Both share one type parameter constrained to IScriptExecutor4, so an arguments
 * object can hold the very factory that receives it.
 */
using System;
using System.Collections.Generic;

using PELTELOR.ElreVia.Core;
using PELTELOR.ElreVia.Core.Components;
using PELTELOR.ElreVia.Core.IEC61131;
using PELTELOR.ElreVia.Core.Device;
using PELTELOR.ElreVia.Core.Document;
using PELTELOR.ElreVia.Core.ExternalFiles;
using PELTELOR.ElreVia.Core.Breakpoints;
using PELTELOR.ElreVia.Core.Logger;
using PELTELOR.ElreVia.Core.Project;

namespace PELTELOR.ElreVia.ScriptEngine.OEMCustomization
{
    [ReleasedInterface]
    public interface IScriptExecutorCreationArguments<TScriptExecutor> where TScriptExecutor : IScriptExecutor4
    {
        ScriptExecutorFactory<TScriptExecutor> Factory { get; set; }

        /// <summary>
        /// There is no setter here or on PythonInterpreterOptions, so callers change the existing
        /// collection in place rather than assigning a new one.
        /// </summary>
        IList<string> SearchPath { get; }

        ScriptExecutorFlags ExecutorFlags { get; set; }

        IDictionary<string, object> PythonInterpreterOptions { get; }

        string Prefix { get; set; }

        string ExecName { get; set; }

        string Version { get; set; }
    }

    [ReleasedDelegate]
    public delegate TScriptExecutor ScriptExecutorFactory<TScriptExecutor>(IScriptExecutorCreationArguments<TScriptExecutor> parameters) where TScriptExecutor : IScriptExecutor4;
}
