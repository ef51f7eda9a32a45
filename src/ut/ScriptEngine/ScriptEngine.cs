using System;
using System.IO;
using System.Collections;
using System.CodeDom.Compiler;
using System.Reflection;
using System.Security;
using System.Security.Policy;
using Microsoft.CSharp;
using System.Collections.Specialized;

namespace ut.ScriptEngine
{
	/// <summary>
	/// ScriptEngine class ,this class encapsulate functions to compile script file into dll file
	/// and run the dll file,and communtricate with the host program.
	/// to compile a script ,you firstly add using item,reference dll,and if code line in
	/// the script needs the host program,you should add eventsources..
	/// </summary>
	public class ScriptEngine
	{
		/// <summary>
		/// internal class ,contain the eventsource name and eventsource type,and
		/// the boolean flag to indicate the eventsource is used or siganl quoted..
		/// </summary>
		private class EventSource
		{
			public string eventSourceName;
			public string eventSourceType;
			public bool isRefered;
			public bool isEventRefered;
			public StringCollection eventHandleFunctionNames=new StringCollection();
			public StringCollection referEvents=new StringCollection();
			public EventSource(string eventSourceName,string eventSourceType)
			{
				this.eventSourceName=eventSourceName;
				this.eventSourceType=eventSourceType;
			}
		}
		// object reference to script startup object.
		private object scriptStartupObject;
		// object reference to script object
		private object scriptObject;
		// object reference to script object type;
		private Type scriptObjectType;
		// reference to IScriptSite object
		private IScriptSite site;
		// script class name
		private string className;
		// writing file name space ..
		private string nameSpace;
		// arraylist to hold eventsources..
		private ArrayList arEventSources=new ArrayList();
		// hold using items...
		private StringCollection usingItems=new StringCollection();
		// hold reference items...
		private StringCollection referenceItems=new StringCollection();
		// hold script code items..
		private ScriptCodeItems codeItems=new ScriptCodeItems();
		// interface to access script source file and resulting dll data ..
		public IFileInterface2 FileInterface=new LocalFileInterface();
	
		public ScriptEngine()
		{
			// These usings are always present. They let the generated startup class name
			// IScriptSite without qualification.
			AddUsingItem("System");
			AddUsingItem("ut.ScriptEngine");
			// The core library and the assembly holding ScriptCodeItem are always referenced, so
			// generated code can use IScriptSite without extra setup.
			AddReferenceItem(typeof(int).Assembly.Location);
			ScriptCodeItem sci=new ScriptCodeItem();
			Type t=sci.GetType();
			AddReferenceItem(System.Reflection.Assembly.GetAssembly(t).Location);
		}

		private CompilerResults InnerCompileCode(string filepath)
		{
			CodeDomProvider provider=new CSharpCodeProvider();
			ICodeCompiler compiler=provider.CreateCompiler();
			string[] referItems=new string[ReferenceItems.Count];
			ReferenceItems.CopyTo(referItems,0);
			// The dll goes next to the source with its extension swapped to dll. The false
			// argument means no debug information is generated.
			CompilerParameters param=new CompilerParameters(referItems,filepath.Substring(0,filepath.LastIndexOf(".")+1)+"dll",false);
			param.GenerateExecutable=false;
			CompilerResults results=compiler.CompileAssemblyFromFile(param,filepath);
			return results;
		}

		private CompilerResults CompileCode2(string filepath)
		{
			CompilerResults results;
			// Only .us files are accepted. Any other extension returns a result whose only content
			// is a single error.
			if(Path.GetExtension(filepath)!=".us")
			{
				results=new CompilerResults(null);
				CompilerError err=new CompilerError();
				err.ErrorText="不支持的文件类型："+Path.GetExtension(filepath);
				results.Errors.Add(err);
				return results;
			}
			// The .cs file is written beside the .us source. Each pass below overwrites it.
			string writepath=filepath.Substring(0,filepath.LastIndexOf(".")+1)+"cs";
			StreamWriter sw=new StreamWriter(writepath);
			StreamReader sr=new StreamReader(filepath);
			foreach(string usingitem in UsingItems)
			{
				sw.WriteLine("using "+usingitem+";");
			}
			sw.WriteLine("namespace "+NameSpace);
			sw.WriteLine("{");
			sw.WriteLine("\tpublic class "+ClassName+"{");
			sw.Write(sr.ReadToEnd());			
			sw.WriteLine();
			sw.WriteLine("\t}");
			sw.WriteLine("}");
			sw.Close();
			sr.Close();
			// The first compile only looks for CS0103 names. Its other errors are not returned.
			results=InnerCompileCode(writepath);
			if(results.Errors.Count!=0)//has error.
			{
				foreach(CompilerError err in results.Errors)
				{
					if(err.ErrorNumber=="CS0103")
					{
						string name=GetUndefineName(err.ErrorText);
						SetEventSourceRefer(name);
					}
				}
			}
			sw=new StreamWriter(writepath);
			sr=new StreamReader(filepath);
			foreach(string usingitem in UsingItems)
			{
				sw.WriteLine("using "+usingitem+";");
			}
			sw.WriteLine("namespace "+NameSpace);
			sw.WriteLine("{");
			sw.WriteLine("\tpublic class "+ClassName+"{");
			foreach(EventSource es in arEventSources)
			{
				if(es.isRefered)
				{
					sw.WriteLine("\t\tpublic "+es.eventSourceType+" "+es.eventSourceName+";");
				}
			}
			sw.Write(sr.ReadToEnd());			
			sw.WriteLine();
			sw.WriteLine("\t}");
			sw.WriteLine("}");
			sw.Close();
			sr.Close();
			results=InnerCompileCode(writepath);
			// Errors from the pass with fields are returned before any startup code is generated.
			if(results.Errors.Count!=0)
			{
				return results;
			}
			SetEventReference();
			sw=new StreamWriter(writepath);
			sr=new StreamReader(filepath);
			foreach(string usingitem in UsingItems)
			{
				sw.WriteLine("using "+usingitem+";");
			}
			sw.WriteLine("namespace "+NameSpace);
			sw.WriteLine("{");
			sw.WriteLine("\tpublic class "+ClassName+"{");
			foreach(EventSource es in arEventSources)
			{
				if(es.isRefered)
				{
					sw.WriteLine("\t\tpublic "+es.eventSourceType+" "+es.eventSourceName+";");
				}
			}
			sw.Write(sr.ReadToEnd());			
			sw.WriteLine();
			sw.WriteLine("\t}");
			// Handlers are bound by the naming pattern __HE__<source>_<event>. The script must
			// define methods with exactly those names.
			sw.WriteLine("\tpublic class _startup__ {");
			sw.WriteLine("\t\tprivate "+ClassName+" script;");
			sw.WriteLine("\t\tpublic IScriptSite Site;");
			sw.WriteLine("\t\tpublic void Startup()");
			sw.WriteLine("\t\t{");
			sw.WriteLine("\t\t\tthis.script = new "+ClassName+"();");
			int i=1;
			foreach(EventSource es in arEventSources)
			{
				if(es.isRefered||es.isEventRefered)
				{
					string instancename="object"+i.ToString();
					sw.WriteLine("\t\t\tobject "+instancename+" = Site.GetEventSourceInstance(\""+es.eventSourceName+"\");");
					sw.WriteLine("\t\t\tif("+instancename+" != null) {");
					if(es.isRefered)
					{
						sw.WriteLine("\t\t\t\tscript."+es.eventSourceName+" = ("+es.eventSourceType+")"+instancename+";");
					}
					if(es.isEventRefered)
					{
						Type esType=Type.GetType(es.eventSourceType);
						if(esType==null)
						{
							sw.Close();
							sr.Close();
							throw new ScriptException(ScriptError.NoSuchType,"在宿主程序中无法找到类型："+es.eventSourceType);
						}
						foreach (string referEvent in es.referEvents)
						{
							System.Reflection.EventInfo evt=esType.GetEvent(referEvent);
							if (evt==null)
							{
								sw.Close();
								sr.Close();
								throw new ScriptException(ScriptError.NoSuchEvent,"在宿主程序中无法找到类"+es.eventSourceType+"的事件"+referEvent);
							}
							string delegateName=evt.EventHandlerType.FullName;

							sw.WriteLine("\t\t\t\t(("+es.eventSourceType+")"+instancename+")."+referEvent+" += new "+
								delegateName+"(script.__HE__"+es.eventSourceName+"_"+referEvent+");");
						}
					}
					sw.WriteLine("\t\t\t}");
					i++;
				}
			}
			sw.WriteLine("\t\t}");
			sw.WriteLine("\t}");
			sw.WriteLine("}");
			sw.Close();
			sr.Close();
			results=InnerCompileCode(writepath);
			return results;
		}
		/// <summary>
		/// compile script code,return a ScriptCompilerResults class,with error/warning information..
		/// </summary>
		/// <param name="destFile">destFile name of the compiled dll file</param>
		/// <returns>a ScriptCompilerResults class </returns>
		public ScriptCompilerResults CompileCode(string destFile)
		{
			// Compiles in two passes. The first pass emits the script without host fields so that
			// every host name it uses shows up as an undefined-name error. The second pass
			// declares a field for each such event source and adds the startup class. Reference
			// flags are cleared first so names found by an earlier compile do not leak in.
			ClearEventSourceRef();
			int StartLine=0;
			// The .cs file sits beside destFile with only the extension swapped. The path must
			// contain a dot, or LastIndexOf returns -1 and the name loses its stem.
			string writepath=destFile.Substring(0,destFile.LastIndexOf(".")+1)+"cs";
			StreamWriter sw=new StreamWriter(writepath);
			StringWriter tw=new StringWriter();
			// Engine items from an earlier compile would otherwise be counted twice when lines are
			// mapped. Only user items survive between compiles.
			ClearEngineCodeItems();
			foreach(string usingitem in UsingItems)
			{
				tw.WriteLine("using "+usingitem+";");
				StartLine++;
			}
			tw.WriteLine("namespace "+NameSpace);
			tw.WriteLine("{");
			// StartLine counts the lines written so far. The namespace line and its brace add two.
			StartLine+=2;
			tw.WriteLine("\tpublic class "+ClassName);
			tw.WriteLine("\t{");
			StartLine+=2;
			
			ScriptCodeItem sci=new ScriptCodeItem(ScriptCodeItem.CodeItemType.Engine,tw.ToString());
			sci.StartLine=1;
			sw.Write(sci.SourceText);
			tw.Close();
			// first round..
			foreach(ScriptCodeItem item in CodeItems)
			{
				if(item.ItemType!=ScriptCodeItem.CodeItemType.Engine)
				{
					item.StartLine=StartLine;
					sw.Write(item.SourceText);
					StartLine+=item.LineCount;
				}
			}
			tw=new StringWriter();			
			tw.WriteLine("\t}");
			tw.WriteLine("}");
			sci=new ScriptCodeItem(ScriptCodeItem.CodeItemType.Engine,tw.ToString());
			sci.StartLine=StartLine;
			sw.Write(sci.SourceText);
			// first round end..
			sw.Close();
			tw.Close();
			CompilerResults results=InnerCompileCode(writepath);
			if(results.Errors.Count!=0)//has error.
			{
				foreach(CompilerError err in results.Errors)
				{
					// CS0103 (name does not exist) and CS0246 (type or namespace not found) are
					// the errors a bare host object name can produce. A name that matches no
					// registered event source is ignored.
					if(err.ErrorNumber=="CS0103"||err.ErrorNumber=="CS0246")
					{
						string name=GetUndefineName(err.ErrorText);
						SetEventSourceRefer(name);
					}
				}
			}
			ClearEngineCodeItems();
			StartLine=0;
			// Event code items are scanned only after the first pass. Each hooked event adds one
			// entry to referEvents and one to eventHandleFunctionNames, in the same order.
			SetEventReference();
			tw=new StringWriter();
			sw=new StreamWriter(writepath);
			
			foreach(string usingitem in UsingItems)
			{
				tw.WriteLine("using "+usingitem+";");
				StartLine++;
			}
			tw.WriteLine("namespace "+NameSpace);
			tw.WriteLine("{");
			tw.WriteLine("\tpublic class "+ClassName);
			tw.WriteLine("\t{");
			// Four header lines: the namespace line, its brace, the class line and the class
			// brace.
			StartLine+=4;
			foreach(EventSource es in arEventSources)
			{
				if(es.isRefered)
				{
					tw.WriteLine("\t\tpublic "+es.eventSourceType+" "+es.eventSourceName+";");
					StartLine++;
				}
			}
			sci=new ScriptCodeItem(ScriptCodeItem.CodeItemType.Engine,tw.ToString());
			sci.StartLine=1;
			CodeItems.Add(sci);
			sw.Write(sci.SourceText);
			tw.Close();
			// StartLine now holds the number of header lines, so the first user line is the next
			// one, counted from 1. With 2 usings and 1 field there are 2+4+1=7 header lines, and
			// the script starts on line 8.
			StartLine++;
			foreach(ScriptCodeItem item in CodeItems)
			{
				if(item.ItemType!=ScriptCodeItem.CodeItemType.Engine)
				{
					// Each user item records the generated-file line it starts on.
					// ScriptCompilerError.Line relies on this to turn compiler lines back into
					// script lines.
					item.StartLine=StartLine;
					sw.Write(item.SourceText);
					StartLine+=item.LineCount;
				}
			}
			tw=new StringWriter();
			tw.WriteLine("\t}");
			tw.WriteLine("\tpublic class _startup__ {");
			tw.WriteLine("\t\tpublic "+ClassName+" script;");
			tw.WriteLine("\t\tpublic IScriptSite Site;");
			// Run reads this field back to find the script class. The generated field name must
			// stay in step with the name Run asks for.
			tw.WriteLine("\t\tpublic string ClassName = \""+ClassName+"\";");
			tw.WriteLine("\t\tpublic void Startup()");
			tw.WriteLine("\t\t{");
			tw.WriteLine("\t\t\tthis.script = new "+ClassName+"();");
			int iRef=1;
			foreach(EventSource es in arEventSources)
			{
				if(es.isRefered||es.isEventRefered)
				{
					// The counter rises only for event sources that are emitted. This keeps
					// object1, object2 and so on unique inside Startup.
					string InstanceName="object"+iRef.ToString();
					tw.WriteLine("\t\t\tobject "+InstanceName+" = Site.GetEventSourceInstance(\""+es.eventSourceName+"\");");
					// If the host returns null for a source, its field stays null and none of its
					// handlers are attached. Startup still goes on.
					tw.WriteLine("\t\t\tif("+InstanceName+" != null) {");
					if(es.isRefered)
					{
						tw.WriteLine("\t\t\t\tscript."+es.eventSourceName+" = ("+es.eventSourceType+")"+InstanceName+";");
					}
					if(es.isEventRefered)
					{
						// The type is looked up in the assemblies already loaded into this
						// AppDomain, so the host's assembly must be loaded before compiling.
						Type esType=GetType(es.eventSourceType);
						if(esType==null)
						{
							sw.Close();
							throw new ScriptException(ScriptError.NoSuchType,"在宿主程序中无法找到类型："+es.eventSourceType);
						}
						for (int i=0 ; i<es.referEvents.Count; i++)
						{
							string referEvent = es.referEvents[i];
							System.Reflection.EventInfo evt=esType.GetEvent(referEvent);
							if (evt==null)
							{
								sw.Close();
								throw new ScriptException(ScriptError.NoSuchEvent,"在宿主程序中无法找到类"+es.eventSourceType+"的事件"+referEvent);
							}
							string delegateName=evt.EventHandlerType.FullName;

							// The index i pairs an event with its handler name. This works only
							// because both lists are filled together in SetEventReference.
							tw.WriteLine("\t\t\t\t(("+es.eventSourceType+")"+InstanceName+")."+referEvent+" += new "+delegateName+
								"(script."+es.eventHandleFunctionNames[i]+");");
						}
					}
					tw.WriteLine("\t\t\t}");
					iRef++;
				}
			}
			tw.WriteLine("\t\t}");
			tw.WriteLine("\t}");
			tw.WriteLine("}");
			sci=new ScriptCodeItem(ScriptCodeItem.CodeItemType.Engine,tw.ToString());
			sci.StartLine=StartLine;
			CodeItems.Add(sci);
			sw.Write(sci.SourceText);
			tw.Close();
			sw.Close();
			results=InnerCompileCode(writepath);				
			// Wrapping the results maps each compiler error back onto the code item that holds its
			// line.
			return new ScriptCompilerResults(results,CodeItems);
		}
		/// <summary>
		/// add event source to the script engine,before Run, all eventsources should be set..
		/// </summary>
		/// <param name="eventSourceName">event source name</param>
		/// <param name="eventSourceType">event source type</param>
		public void AddEventSource(string eventSourceName,string eventSourceType)
		{
			EventSource es=new EventSource(eventSourceName,eventSourceType);
			arEventSources.Add(es);
		}
		/// <summary>
		/// run the compiled dll file.
		/// </summary>
		/// <param name="nameSpace">the namespace where the script class resides ,for example: MyNamespace</param>
		/// <param name="filePath">the dll file path</param>
		public void Run(string nameSpace,string filePath)
		{
			NameSpace=nameSpace;
			// The file bytes are loaded from memory, so the dll on disk is not kept locked by the
			// load.
			byte[] rawData=FileInterface.OpenFile(filePath,true);
			Run(nameSpace,rawData);
		}
		/// <summary>
		/// run the compiled dll from a byte array
		/// </summary>
		/// <param name="assemblyFileData">raw data of the compiled dll</param>
		public void Run(string nameSpace,byte[] assemblyFileData)
		{
			NameSpace=nameSpace;
			Assembly assembly=Assembly.Load(assemblyFileData);
			if(assembly==null)
				throw new ScriptException(ScriptError.CantLoadAssembly,"不能加载脚本程序集");
			// The startup type is found in the namespace given, which must match the one used
			// when compiling.
			Type startupType=assembly.GetType(NameSpace+"._startup__");
			if(startupType==null)
				throw new ScriptException(ScriptError.CantLoadAssembly,"加载的程序集不是一个脚本程序集");
			scriptStartupObject=startupType.InvokeMember(null,BindingFlags.CreateInstance,null,null,null);
			// Site must be set before Startup is called, because the generated Startup calls
			// Site.GetEventSourceInstance.
			startupType.InvokeMember("Site",BindingFlags.SetField,null,scriptStartupObject,new object[]{Site});
			// A host object whose type does not match its declared event source type makes the
			// generated cast throw here.
			startupType.InvokeMember("Startup",BindingFlags.InvokeMethod,null,scriptStartupObject,null);
			className=(string)startupType.InvokeMember("ClassName",BindingFlags.GetField,null,scriptStartupObject,null);
			scriptObject=startupType.InvokeMember("script",BindingFlags.GetField,null,scriptStartupObject,null);
			scriptObjectType=assembly.GetType(NameSpace+"."+className);
			if(scriptObjectType==null)
			{
				throw new ScriptException(ScriptError.NoSuchScriptType,"在脚本中无法找到类型"+className);
			}
		}
		public void ShutDown()
		{
		}
		/// <summary>
		/// execute the script function 
		/// </summary>
		/// <param name="function">function name in the script </param>
		/// <param name="args">arguments passed to the functions,should be an object array </param>
		/// <returns>return result to the host..</returns>
		public object Execute(string function,object[] args)
		{
			// Only valid after Run has set scriptObject and scriptObjectType. The args array must
			// match the script method's parameters for the binder to pick it.
			return scriptObjectType.InvokeMember(function,BindingFlags.InvokeMethod,null,scriptObject,args);
		}
		/// <summary>
		/// add a using item ,like using System.IO;
		/// </summary>
		/// <param name="item"></param>
		public void AddUsingItem(string item)
		{
			// Duplicates are skipped so the generated file never repeats a using line. The
			// comparison is exact and case-sensitive.
			if(UsingItems.IndexOf(item)==-1)
				UsingItems.Add(item);
		}
		/// <summary>
		/// add a reference item ,like add dll reference..
		/// </summary>
		/// <param name="item"></param>
		public void AddReferenceItem(string item)
		{
			if(ReferenceItems.IndexOf(item)==-1)
				ReferenceItems.Add(item);
		}
		/// <summary>
		/// reset the script engine to initialized state.
		/// </summary>
		public void Reset()
		{
			CodeItems.Clear();
			arEventSources.Clear();
		}
		/// <summary>
		/// the IScriptSite object that the ScriptEngine communicates with the host.
		/// </summary>
		public IScriptSite Site
		{
			get{ return this.site;}
			set{ this.site=value;}
		}
		/// <summary>
		/// script class name
		/// </summary>
		public string ClassName
		{
			get{ return this.className;}
			set{ this.className=value;}
		}
		/// <summary>
		/// script name space ,for example: MyNamespace
		/// </summary>
		public string NameSpace
		{
			get{ return this.nameSpace;}
			set{ this.nameSpace=value;}
		}
		/// <summary>
		/// using items, for example:using System.IO
		/// </summary>
		public StringCollection UsingItems
		{
			get{ return this.usingItems;}
		}
		/// <summary>
		/// reference items, for example: reference to a dll file.
		/// </summary>
		public StringCollection ReferenceItems
		{
			get{ return this.referenceItems;}
		}
		/// <summary>
		/// script code items collection that contain all the items that the script engine needed..
		/// </summary>
		public ScriptCodeItems  CodeItems
		{
			get{ return this.codeItems;}
		}

		private void ClearEventSourceRef()
		{
			foreach(EventSource item in arEventSources)
			{
				item.isRefered=false;
				item.isEventRefered=false;
				item.referEvents.Clear();
				item.eventHandleFunctionNames.Clear();
			}
		}
		// get undefined error object name from err info....
		private string GetUndefineName(string err)
		{
			// Compiler messages may quote the name with curly quotes, depending on the compiler's
			// language. Straight double quotes are tried next, then the single quotes of English
			// messages. Without a quoted pair, an empty string is returned.
			int first=err.IndexOf( '“' );
			int last=err.IndexOf('”',first+1);
			if(first==-1||last==-1)
			{
				first=err.IndexOf( '"' );
				last=err.IndexOf('"',first+1);
				if(first==-1||last==-1)
				{
					first=err.IndexOf( '\'' );
					last=err.IndexOf('\'',first+1);
					if(first==-1||last==-1)
					{
						return string.Empty;
					}
				}
			}
			// This is the text between the first pair of quotes found.
			return err.Substring(first+1,last-first-1);
		}
		// get event source object
		private EventSource GetEventSource(string name)
		{
			foreach(EventSource item in arEventSources)
			{
				if(item.eventSourceName==name)
				{
					return item;
				}
			}
			return null;
		}
		// set event source refer flag in the event source object..
		private void SetEventSourceRefer(string name)
		{
			EventSource item=GetEventSource(name);
			if(item!=null)
			{
				item.isRefered=true;
			}
		}
		// clear all the engine's code items.
		private void ClearEngineCodeItems()
		{
			// The loop walks backwards so RemoveAt does not shift items that are still to be
			// checked.
			for(int i=CodeItems.Count-1;i>=0;i--)
			{
				if(CodeItems[i].ItemType==ScriptCodeItem.CodeItemType.Engine)
					CodeItems.RemoveAt(i);
			}
		}
		// set event signal reference ..
		private	void SetEventReference()
		{
			foreach(ScriptCodeItem item in CodeItems)
			{
				if(item.ItemType==ScriptCodeItem.CodeItemType.Event)
				{
					// Event items whose object name matches no registered source are ignored, and
					// no handler is wired for them.
					EventSource es=GetEventSource(((ScriptEventCodeItem)item).ObjectName);
					if(es!=null)
					{
						es.isEventRefered=true;
						es.referEvents.Add(((ScriptEventCodeItem)item).EventName);
						es.eventHandleFunctionNames.Add(((ScriptEventCodeItem)item).HandleFunctionName);
					}
				}
			}
		}

		private Type GetType(string typeName)
		{
			Type t=null;
			Assembly[] assemblies=AppDomain.CurrentDomain.GetAssemblies();
			foreach(Assembly assembly in assemblies)
			{
				// The first loaded assembly that defines the type name wins.
				t=assembly.GetType(typeName);
				if(t!=null)
					return t;
			}
			return t;
		}

	}
	/// <summary>
	/// contain the script code compiler results ..
	/// </summary>
	public class ScriptCompilerResults
	{
		/// <summary>
		/// Construct a ScriptCompilerResults class from a CompilerResults class with Assembly code item collection 
		/// </summary>
		/// <param name="crs">CompilerResults result</param>
		/// <param name="codeItems">script code item collection</param>
		public ScriptCompilerResults(CompilerResults crs,ScriptCodeItems codeItems)
		{
			results=crs;
			// Items are sorted before lookup, since GetItemWithLineNumber works from their start
			// lines.
			codeItems.Sort();
			for(int i=0;i<results.Errors.Count;i++)
			{
				// An error outside every item can leave item null. Line then reports the raw
				// compiler line.
				ScriptCodeItem item=codeItems.GetItemWithLineNumber(results.Errors[i].Line);
				ScriptCompilerError err=new ScriptCompilerError(results.Errors[i],item);
				errors.Add(err);
			}
		}
		private CompilerResults results;
		private ScriptCompilerErrors errors=new ScriptCompilerErrors();
		/// <summary>
		/// System.Reflection.Assembly object of the compiled assembly..
		/// </summary>
		public System.Reflection.Assembly CompiledAssembly
		{
			get{ return results.CompiledAssembly;}
			set{ results.CompiledAssembly=value;}
		}
		/// <summary>
		/// ScriptCompilerErrors object
		/// </summary>
		public ScriptCompilerErrors Errors
		{
			get{ return this.errors;}
		}
		/// <summary>
		/// Credentials used when executing compiled assembly
		/// </summary>
		public Evidence Evidence
		{
			get{ return results.Evidence;}
			set{ results.Evidence=value;}
		}
		/// <summary>
		/// Exit value from compilation function
		/// Exit value from csc.exe compiler, as -1 = unassigned, 
		/// 0 = success, 1 = compile error, 2 = bad parameter, 
		/// 3 = file system error, 4 = system error
		/// </summary>
		public int NativeCompilerReturnValue
		{
			get{ return results.NativeCompilerReturnValue;}
			set{ results.NativeCompilerReturnValue=value;}
		}
		/// <summary>
		/// List of output messages from compiler
		/// </summary>
		public StringCollection Output
		{
			get{ return results.Output;}
		}
		/// <summary>
		/// Path to physical assembly file, or null if assembly was generated in-memory
		/// </summary>
		public string PathToAssembly
		{
			get{ return results.PathToAssembly;}
			set{ results.PathToAssembly=value;}
		}
		/// <summary>
		/// Temp file collection used to store generated intermediate files, including the physically generated assembly if any.
		/// </summary>
		public TempFileCollection TempFiles
		{
			get{ return results.TempFiles;}
			set{ results.TempFiles=value;}
		}
	}
	/// <summary>
	/// contain the ScriptCompilerError error object..
	/// </summary>
	public class ScriptCompilerError
	{
		CompilerError error;
		private ScriptCodeItem codeItem;
		public ScriptCompilerError()
		{
		}
		/// <summary>
		/// construct a ScriptCompilerError from a CompilerError and a ScriptCodeItem.
		/// </summary>
		/// <param name="error">CompilerError</param>
		/// <param name="codeItem">ScriptCodeItem</param>
		public ScriptCompilerError(CompilerError error,ScriptCodeItem codeItem)
		{
			this.error=error;
			this.codeItem=codeItem;
		}
		public override string ToString()
		{
			// Errors with no source file, such as a bad file type, are shown without a position.
			if(error.FileName.Length>0)
			{
				object[] args=new object[]{
											  Line,
											  Column,
											  error.IsWarning?"warning":"error",
											  error.ErrorNumber,
											  error.ErrorText
										  };
				return string.Format("({0},{1}) : {2} {3}: {4}",args);
			}
			else
			{
				return string.Format("{0} {1}: {2}",error.IsWarning?"warning":"error",error.ErrorNumber,error.ErrorText);
			}
		}
		/// <summary>
		/// Column number where the source of the error occurs, -1 if no source error could be found. Default is -1.
		/// </summary>
		public int Column
		{
			get{ return error.Column;}
			set{ error.Column=value;}
		}
		/// <summary>
		/// Line number where the source of the error occurs, -1 if no source error could be found. Default is -1.
		/// </summary>
		public int Line
		{
			get
			{ 
				if(codeItem==null)
					return error.Line; 
				// This converts a generated-file line into a line within the item. For example,
				// compiler line 12 in an item starting at 8 gives 12-8+1=5.
				return error.Line-codeItem.StartLine+1;
			}
			set
			{
				if(codeItem==null)
					error.Line=value; 
				else
					error.Line=value+codeItem.StartLine-1;
			}
		}
		/// <summary>
		/// Indicates whether this is a warning and not a fatal error. Default is false.
		/// </summary>
		public bool IsWarning
		{
			get{ return error.IsWarning;}
			set{ error.IsWarning=value;}
		}
		/// <summary>
		/// Error message number
		/// </summary>
		public string ErrorNumber
		{
			get{ return error.ErrorNumber;}
			set{ error.ErrorNumber=value;}
		}
		/// <summary>
		/// Text of the error message
		/// </summary>
		public string ErrorText
		{
			get{ return error.ErrorText;}
			set{ error.ErrorText=value;}
		}
		/// <summary>
		/// Source file that caused the error
		/// </summary>
		public string FileName
		{
			get{ return error.FileName;}
			set{ error.FileName=value;}
		}
		/// <summary>
		/// script code item of the script file that contain the error source
		/// </summary>
		public ScriptCodeItem CodeItem
		{
			get{ return this.codeItem;}
			set{ this.codeItem=value;}
		}
	}
	/// <summary>
	/// contain ScriptCompilerError objects ,like NET2 CompilerErrors class.
	/// </summary>
	public class ScriptCompilerErrors: CollectionBase
	{
		/// <summary>
		/// ScriptCompilerError collection item indexer
		/// </summary>
		public ScriptCompilerError this[int index] 
		{
			get
			{
				return (ScriptCompilerError)List[index];
			}
			set
			{
				List[index] = value;
			}
		} 

		/// <summary>
		/// add a ScriptCompilerError object to to the collection.
		/// </summary>
		/// <param name="value"> ScriptCompilerError object</param>
		/// <returns>index to the added object</returns>
		public int Add(ScriptCompilerError value)
		{
			return(List.Add(value));
		}

		/// <summary>
		/// return the index of a ScriptCompilerError object.
		/// </summary>
		/// <param name="value">ScriptCompilerError object</param>
		/// <returns>index of the ScriptCompilerError object </returns>
		public int IndexOf(ScriptCompilerError value)
		{
			return(List.IndexOf(value));
		}

		/// <summary>
		/// insert a ScriptCompilerError object  to the collection.
		/// </summary>
		/// <param name="index">index in the collection to insert</param>
		/// <param name="value">ScriptCompilerError object</param>
		public void Insert(int index, ScriptCompilerError value)
		{
			List.Insert(index, value);
		}

		/// <summary>
		/// remove a ScriptCompilerError object.
		/// </summary>
		/// <param name="value">ScriptCompilerError object</param>
		public void Remove(ScriptCompilerError value)
		{
			List.Remove(value);
		}

		/// <summary>
		/// check if a ScriptCompilerError object exists ..
		/// </summary>
		/// <param name="value">ScriptCompilerError object</param>
		/// <returns>if exits returns true</returns>
		public bool Contains(ScriptCompilerError value)
		{
			return(List.Contains(value));
		}

		/// <summary>
		/// method override ...
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		protected override void OnInsert(int index, Object value)
		{
			// CollectionBase calls these hooks, so only ScriptCompilerError objects can enter the
			// list, whether through Add, Insert or the indexer.
			if(!(value is ScriptCompilerError))
				throw new ArgumentException
					("value must be of type ScriptCompilerError.", "value");
		}

		/// <summary>
		/// override method .
		/// </summary>
		/// <param name="index"></param>
		/// <param name="value"></param>
		protected override void OnRemove(int index, Object value)
		{
			if(!(value is ScriptCompilerError))
				throw new ArgumentException
					("value must be of type ScriptCompilerError.", "value");
		}

		/// <summary>
		/// override method.
		/// </summary>
		/// <param name="index"></param>
		/// <param name="oldValue"></param>
		/// <param name="newValue"></param>
		protected override void OnSet(int index, Object oldValue, Object newValue)
		{
			if(!(newValue is ScriptCompilerError))
				throw new ArgumentException
					("value must be of type ScriptCompilerError.", "value");
		}

		/// <summary>
		/// override method
		/// </summary>
		/// <param name="value"></param>
		protected override void OnValidate(Object value)
		{
			if(!(value is ScriptCompilerError))
				throw new ArgumentException
					("value must be of type ScriptCompilerError.", "value");
		}
	}

}
