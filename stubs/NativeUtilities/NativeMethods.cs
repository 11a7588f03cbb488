// Stand-in for the C runtime, the Win32 calls and the IR device drivers that NativeUtilities calls:
// memory, handles, a table of named mappings and mutexes shared within the process, and the
// devices, which keep what they are sent.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;

namespace NativeUtilities
{
    public static unsafe class NativeMethods
    {
        public static bool configRead;
        public static int abortIndicator;
        public static void* myHandle;

        // what reached the devices and the system, in order
        public static ArrayList executionStates = new ArrayList();
        public static ArrayList blasterCodes = new ArrayList();
        public static ArrayList ir200Channels = new ArrayList();
        public static ArrayList closedHandles = new ArrayList();

        private static Hashtable mappings = new Hashtable();
        private static Hashtable mutexes = new Hashtable();
        private static Hashtable handles = new Hashtable();
        private static int lastHandle = 0x100;

        // the blocks made by new and not yet deleted
        public static int liveBlocks;

        public static void* @new(int size)
        {
            liveBlocks++;
            IntPtr memory = Marshal.AllocHGlobal(size);
            // Fills the block with zeros, unlike C++ new, which leaves it uninitialised.
            for (int i = 0; i < size; i++)
            {
                ((byte*)memory)[i] = 0;
            }
            return memory.ToPointer();
        }

        public static void delete(void* memory)
        {
            // Deleting a null pointer still lowers liveBlocks here, while C++ delete does nothing
            // for null.
            liveBlocks--;
            Marshal.FreeHGlobal(new IntPtr(memory));
        }

        private static void* NewHandle(object target)
        {
            lastHandle++;
            handles[lastHandle] = target;
            return (void*)lastHandle;
        }

        public static bool CloseHandle(void* handle)
        {
            closedHandles.Add(new IntPtr(handle));
            handles.Remove((int)handle);
            // Succeeds even for a handle never opened or already closed, unlike Win32 CloseHandle,
            // which then fails.
            return true;
        }

        // the block of the mapping named, made on first use
        public static void* CreateFileMapping(string name, int size)
        {
            if (!mappings.Contains(name))
            {
                mappings[name] = new IntPtr(@new(size));
            }
            return NewHandle(mappings[name]);
        }

        public static void* OpenFileMapping(string name)
        {
            return mappings.Contains(name) ? NewHandle(mappings[name]) : null;
        }

        public static void* MapViewOfFile(void* mapping)
        {
            return ((IntPtr)handles[(int)mapping]).ToPointer();
        }

        public static bool UnmapViewOfFile(void* view)
        {
            return true;
        }

        public static void* CreateMutex(string name)
        {
            if (!mutexes.Contains(name))
            {
                mutexes[name] = new Mutex();
            }
            return NewHandle(mutexes[name]);
        }

        public static uint WaitForSingleObject(void* handle, int milliseconds)
        {
            return ((Mutex)handles[(int)handle]).WaitOne(milliseconds) ? 0u : 0x102u;
        }

        public static bool ReleaseMutex(void* handle)
        {
            ((Mutex)handles[(int)handle]).ReleaseMutex();
            return true;
        }

        public static EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE state)
        {
            executionStates.Add(state);
            // Returns the state just set, while Win32 returns the state that was in effect before.
            return state;
        }

        public static int blaster_send(void* port, int length, byte* code)
        {
            blasterCodes.Add(Marshal.PtrToStringAnsi(new IntPtr(code), length));
            return length;
        }

        public static void SendIR200ChannelNumber(int comPort, string channelNumber, string filename, int repeatCount, int buttonDelay, bool sendEnter, bool prependEnter)
        {
            ir200Channels.Add("COM" + comPort + " " + (prependEnter ? "enter " : "") + channelNumber + (sendEnter ? " enter" : "")
                + " x" + repeatCount + " " + buttonDelay + "ms " + filename);
        }
    }
}
