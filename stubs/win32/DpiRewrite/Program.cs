// Stand-in for the Windows host: Mono 6.8 lacks Control.DeviceDpi (.NET 4.7), so this rewrites each call of it
// in a built assembly into a call of <Module>.DeviceDpi(Control), added here, which asks the device for its DPI.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mono.Cecil;
using Mono.Cecil.Cil;

namespace DpiRewrite
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            bool symbols = File.Exists(Path.ChangeExtension(args[0], ".pdb"));
            var read = new ReaderParameters { ReadWrite = true, ReadSymbols = symbols };
            using (var module = ModuleDefinition.ReadModule(args[0], read))
            {
                var calls = module.Types.SelectMany(AllTypes).SelectMany(t => t.Methods).Where(m => m.HasBody)
                    .SelectMany(m => m.Body.Instructions)
                    .Where(i => i.Operand is MethodReference r && r.Name == "get_DeviceDpi"
                        && r.DeclaringType.FullName == "System.Windows.Forms.Control").ToList();
                if (calls.Count == 0)
                {
                    return;
                }
                MethodDefinition dpi = AddDeviceDpi(module);
                foreach (Instruction call in calls)
                {
                    call.OpCode = OpCodes.Call;
                    call.Operand = dpi;
                }
                module.Write(new WriterParameters { WriteSymbols = symbols });
                Console.WriteLine("DpiRewrite: {0} call(s) of Control.DeviceDpi in {1}", calls.Count,
                    Path.GetFileName(args[0]));
            }
        }

        private static IEnumerable<TypeDefinition> AllTypes(TypeDefinition type)
        {
            return new[] { type }.Concat(type.NestedTypes.SelectMany(AllTypes));
        }

        // static int DeviceDpi(Control c) { Graphics g = Graphics.FromHwnd(c.IsHandleCreated ? c.Handle : IntPtr.Zero);
        //     int dpi = (int)g.DpiX; g.Dispose(); return dpi; }   (no handle: the screen's DPI)
        private static MethodDefinition AddDeviceDpi(ModuleDefinition module)
        {
            // Each call of the added method creates a Graphics for the control's window, reads
            // DpiX, truncates it to int and disposes the Graphics; the .NET Framework DeviceDpi
            // getter instead returns a value the control keeps, without creating a Graphics.
            var method = new MethodDefinition("DeviceDpi",
                MethodAttributes.Assembly | MethodAttributes.Static | MethodAttributes.HideBySig, module.TypeSystem.Int32);
            method.Parameters.Add(new ParameterDefinition("control", ParameterAttributes.None,
                module.ImportReference(typeof(Control))));
            var graphics = new VariableDefinition(module.ImportReference(typeof(Graphics)));
            method.Body.Variables.Add(graphics);
            ILProcessor il = method.Body.GetILProcessor();
            Instruction handle = il.Create(OpCodes.Ldarg_0);
            Instruction fromHwnd = il.Create(OpCodes.Call, module.ImportReference(typeof(Graphics).GetMethod("FromHwnd")));
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Callvirt, module.ImportReference(typeof(Control).GetProperty("IsHandleCreated").GetGetMethod()));
            il.Emit(OpCodes.Brtrue_S, handle);
            il.Emit(OpCodes.Ldsfld, module.ImportReference(typeof(IntPtr).GetField("Zero")));
            il.Emit(OpCodes.Br_S, fromHwnd);
            il.Append(handle);
            il.Emit(OpCodes.Callvirt, module.ImportReference(typeof(Control).GetProperty("Handle").GetGetMethod()));
            il.Append(fromHwnd);
            il.Emit(OpCodes.Stloc_0);
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Callvirt, module.ImportReference(typeof(Graphics).GetProperty("DpiX").GetGetMethod()));
            il.Emit(OpCodes.Conv_I4);
            il.Emit(OpCodes.Ldloc_0);
            il.Emit(OpCodes.Callvirt, module.ImportReference(typeof(Graphics).GetMethod("Dispose")));
            il.Emit(OpCodes.Ret);
            module.GetType("<Module>").Methods.Add(method);
            return method;
        }
    }
}
