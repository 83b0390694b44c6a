/*
 * Writes a minidump of the running process through the dbghelp MiniDumpWriteDump function. The
 * public method always requests a Normal dump with no exception information. The inner Write
 * creates the file, gathers the current process handle and id and the calling thread id, then
 * calls the import that takes a null exception pointer when none is available. A false result
 * becomes a Win32Exception built from the last Win32 error, which the SetLastError import setting
 * keeps available.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace DorroZa.Gui.CrashDump
{
  public class MiniDumpService : IMiniDumpService
  {
    public void WriteMemoryDump(string fileName)
    {
      Win32Impl.Option dumpOptions = Win32Impl.Option.Normal;

      if (!Win32Impl.Write(fileName, dumpOptions))
        throw new Win32Exception(Marshal.GetLastWin32Error());
    }

    // p/invoke
    private static class Win32Impl
    {
      public static bool Write(string fileName, Option dumpType)
      {
        return Write(fileName, dumpType, ExceptionInfo.None);
      }

      /// <summary>
      /// The two imports bind the same native function and differ only in the exception parameter:
      /// one passes the structure by reference, the other passes IntPtr.Zero for no exception
      /// information.
      /// </summary>
      [DllImport("dbghelp.dll", SetLastError = true)]
      private static extern bool MiniDumpWriteDump(
          IntPtr hProcess,
          uint ProcessId,
          Microsoft.Win32.SafeHandles.SafeFileHandle hFile,
          uint DumpType,
          ref MiniDumpExceptionInformation ExceptionParam,
          IntPtr UserStreamParam,
          IntPtr CallbackParam
      );

      [DllImport("dbghelp.dll", SetLastError = true)]
      private static extern bool MiniDumpWriteDump(
          IntPtr hProcess,
          uint ProcessId,
          Microsoft.Win32.SafeHandles.SafeFileHandle hFile,
          uint DumpType,
          IntPtr ExceptionParam,
          IntPtr UserStreamParam,
          IntPtr CallbackParam
      );

      [DllImport("kernel32.dll")]
      private static extern uint GetCurrentThreadId();

      private static bool Write(string fileName, Option options, ExceptionInfo exceptionInfo)
      {
        // FileMode.Create replaces an existing file of the same name, and FileShare.None keeps
        // other openers out until the stream is disposed.
        using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None))
        {
          Process process = Process.GetCurrentProcess();
          IntPtr processHandle = process.Handle;
          uint processId = (uint)process.Id;

          MiniDumpExceptionInformation exp = new MiniDumpExceptionInformation();
          exp.ThreadId = GetCurrentThreadId();
          exp.ClientPointers = false;
          exp.ExceptionPointers = IntPtr.Zero;
          // With ExceptionInfo.None the pointer stays zero, so the IntPtr overload is chosen
          // below.
          if (exceptionInfo == ExceptionInfo.Present)
            exp.ExceptionPointers = Marshal.GetExceptionPointers();

          bool bRet = exp.ExceptionPointers == IntPtr.Zero ?
                      MiniDumpWriteDump(processHandle, processId, stream.SafeFileHandle, (uint)options, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero)
                      : MiniDumpWriteDump(processHandle, processId, stream.SafeFileHandle, (uint)options, ref exp, IntPtr.Zero, IntPtr.Zero);

          return bRet;
        }
      }

      /// <summary>
      /// The flags combine with bitwise OR and are cast to uint when passed to the native call.
      /// </summary>
      [Flags]
      public enum Option : uint
      {
        // From dbghelp.h:
        Normal = 0x00000000,
        WithDataSegs = 0x00000001,
        WithFullMemory = 0x00000002,
        WithHandleData = 0x00000004,
        FilterMemory = 0x00000008,
        ScanMemory = 0x00000010,
        WithUnloadedModules = 0x00000020,
        WithIndirectlyReferencedMemory = 0x00000040,
        FilterModulePaths = 0x00000080,
        WithProcessThreadData = 0x00000100,
        WithPrivateReadWriteMemory = 0x00000200,
        WithoutOptionalData = 0x00000400,
        WithFullMemoryInfo = 0x00000800,
        WithThreadInfo = 0x00001000,
        WithCodeSegs = 0x00002000,
        WithoutAuxiliaryState = 0x00004000,
        WithFullAuxiliaryState = 0x00008000,
        WithPrivateWriteCopyMemory = 0x00010000,
        IgnoreInaccessibleMemory = 0x00020000,
        ValidTypeFlags = 0x0003ffff,
      }

      private enum ExceptionInfo
      {
        None,
        Present
      }

      /// <summary>
      /// Sequential layout, Pack = 4 and the Bool marshalling fix how this structure is laid out
      /// for the native side.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, Pack = 4)]
      private struct MiniDumpExceptionInformation
      {
        public uint ThreadId;
        public IntPtr ExceptionPointers;
        [MarshalAs(UnmanagedType.Bool)]
        public bool ClientPointers;
      }
    }
  }
}
