// Stand-in for the Unity engine's network code generator; this is NOT the engine's tool.
// Rewrites [Command]/[ClientRpc] methods so that a call goes through NetworkBehaviour.SendCommandInternal /
// SendRPCInternal(name, object[] args); the original body is moved to a new private method UserCode_<name>.
// Usage: dotnet Weaver.dll <path-to-assembly>   (rewritten in place; running it again changes nothing)
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

static class Weaver
{
    const string Ns = "UnityEngine.Networking";

    static int Main(string[] args)
    {
        if (args.Length != 1) { Console.Error.WriteLine("usage: Weaver <path-to-assembly>"); return 2; }
        try { return Run(Path.GetFullPath(args[0])); }
        catch (Exception e) { Console.Error.WriteLine($"Weaver: error: {e.Message}"); return 1; }
    }

    static int Run(string path)
    {
        if (!File.Exists(path)) throw new FileNotFoundException($"assembly not found: {path}");
        string pdb = Path.ChangeExtension(path, ".pdb");
        bool symbols = File.Exists(pdb);
        ModuleDefinition module = null;
        if (symbols)
        {
            try { module = Read(path, File.ReadAllBytes(pdb)); }
            catch (Exception e) { Console.WriteLine($"Weaver: warning: cannot read symbols ({e.Message}); weaving without them"); symbols = false; }
        }
        module ??= Read(path, null);

        int woven = 0;
        foreach (TypeDefinition type in module.GetTypes().ToList())
            foreach (MethodDefinition method in type.Methods.ToList())
            {
                string kind = NetKind(method);
                if (kind == null) continue;
                // A static Command or ClientRpc is skipped with a warning; Unity's UNet weaver
                // reports it as an error.
                if (method.IsStatic) { Console.WriteLine($"Weaver: warning: skipping static {type.FullName}.{method.Name}"); continue; }
                if (type.Methods.Any(m => m.Name == "UserCode_" + method.Name)) continue; // already woven
                // Method names go unchecked; Unity's UNet weaver also requires a Command name to
                // start with Cmd and a ClientRpc name to start with Rpc.
                Check(method);
                Weave(module, method, kind == "CommandAttribute" ? "SendCommandInternal" : "SendRPCInternal");
                Console.WriteLine($"Weaver: {kind.Replace("Attribute", "")} {type.FullName}.{method.Name}");
                woven++;
            }

        if (woven > 0) // an unchanged (already woven) file is left untouched, timestamp included
            module.Write(path, new WriterParameters { WriteSymbols = symbols, SymbolWriterProvider = symbols ? new PortablePdbWriterProvider() : null });
        Console.WriteLine($"Weaver: {woven} method(s) woven in {path}");
        return 0;
    }

    static ModuleDefinition Read(string path, byte[] pdb)
    {
        var rp = new ReaderParameters { ReadingMode = ReadingMode.Immediate, InMemory = true };
        if (pdb != null)
        {
            rp.ReadSymbols = true;
            rp.SymbolReaderProvider = new PortablePdbReaderProvider();
            rp.SymbolStream = new MemoryStream(pdb);
        }
        return ModuleDefinition.ReadModule(new MemoryStream(File.ReadAllBytes(path)), rp);
    }

    static string NetKind(MethodDefinition m)
    {
        foreach (CustomAttribute a in m.CustomAttributes)
            if (a.AttributeType.Namespace == Ns && (a.AttributeType.Name == "CommandAttribute" || a.AttributeType.Name == "ClientRpcAttribute")
                && a.AttributeType.FullName == Ns + "." + a.AttributeType.Name)
                return a.AttributeType.Name;
        return null;
    }

    static void Check(MethodDefinition m)
    {
        string where = $"{m.DeclaringType.FullName}.{m.Name}";
        if (!m.HasBody) throw new InvalidOperationException($"{where} has no body");
        if (m.ReturnType.MetadataType != MetadataType.Void) throw new InvalidOperationException($"{where} must return void");
        if (m.HasGenericParameters) throw new InvalidOperationException($"{where} must not be generic");
        if (m.Parameters.Any(p => p.ParameterType.IsByReference)) throw new InvalidOperationException($"{where} must not have ref/out parameters");
    }

    static MethodReference SendMethod(ModuleDefinition module, string name)
    {
        string full = Ns + ".NetworkBehaviour";
        TypeReference nb = (TypeReference)module.GetType(full) ?? module.GetTypeReferences().FirstOrDefault(t => t.FullName == full);
        if (nb == null)
        {
            AssemblyNameReference engine = module.AssemblyReferences.FirstOrDefault(a => a.Name == "UnityEngine")
                ?? throw new InvalidOperationException("module does not reference the UnityEngine assembly");
            nb = new TypeReference(Ns, "NetworkBehaviour", module, engine);
        }
        var r = new MethodReference(name, module.TypeSystem.Void, nb) { HasThis = true };
        r.Parameters.Add(new ParameterDefinition(module.TypeSystem.String));
        r.Parameters.Add(new ParameterDefinition(new ArrayType(module.TypeSystem.Object)));
        return r;
    }

    static void Weave(ModuleDefinition module, MethodDefinition m, string send)
    {
        // 1. move the body to a new private method UserCode_<name>
        var user = new MethodDefinition("UserCode_" + m.Name, MethodAttributes.Private | MethodAttributes.HideBySig, module.TypeSystem.Void);
        foreach (ParameterDefinition p in m.Parameters)
            user.Parameters.Add(new ParameterDefinition(p.Name, p.Attributes & ~ParameterAttributes.HasDefault, p.ParameterType));
        m.DeclaringType.Methods.Add(user);

        MethodBody from = m.Body, to = user.Body;
        to.InitLocals = from.InitLocals;
        to.MaxStackSize = from.MaxStackSize;
        foreach (VariableDefinition v in from.Variables) to.Variables.Add(v);
        foreach (Instruction ins in from.Instructions)
        {
            if (ins.Operand is ParameterDefinition p && p.Method == (IMethodSignature)m)
                ins.Operand = p.Index < 0 ? to.ThisParameter : user.Parameters[p.Index];
            to.Instructions.Add(ins);
        }
        foreach (ExceptionHandler h in from.ExceptionHandlers) to.ExceptionHandlers.Add(h);

        MethodDebugInformation dOld = m.DebugInformation, dNew = user.DebugInformation;
        foreach (SequencePoint sp in dOld.SequencePoints) dNew.SequencePoints.Add(sp);
        dNew.Scope = dOld.Scope;
        dOld.SequencePoints.Clear();
        dOld.Scope = null;

        // 2. new body: this.Send*Internal("<name>", new object[] { args... }); return;
        m.Body = new MethodBody(m);
        ILProcessor il = m.Body.GetILProcessor();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldstr, m.Name);
        il.Emit(OpCodes.Ldc_I4, m.Parameters.Count);
        il.Emit(OpCodes.Newarr, module.TypeSystem.Object);
        foreach (ParameterDefinition p in m.Parameters)
        {
            il.Emit(OpCodes.Dup);
            il.Emit(OpCodes.Ldc_I4, p.Index);
            il.Emit(OpCodes.Ldarg, p);
            if (p.ParameterType.IsValueType || p.ParameterType.IsGenericParameter) il.Emit(OpCodes.Box, p.ParameterType);
            il.Emit(OpCodes.Stelem_Ref);
        }
        il.Emit(OpCodes.Callvirt, SendMethod(module, send));
        il.Emit(OpCodes.Ret);
        m.Body.OptimizeMacros();
    }
}
