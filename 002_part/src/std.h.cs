/*
 * Declares opaque native value types whose static members assign, move or destroy values in place
 * by calling the map and pair helpers on the same memory. NativeValueHolder fixes its size at 28
 * bytes so native code sees the expected layout, and the other structs have no fields. Copy and
 * Relocate have empty bodies and leave both arguments untouched.
 */
namespace std
{
    /// <summary>
    /// Size = 28 reserves exactly 28 bytes with no managed fields, so this struct is only usable
    /// through pointers handed to native code.
    /// </summary>
    [global::System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 28)]
    [global::Microsoft.VisualC.MiscellaneousBits(64)]
    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeValueHolder
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void Assign(NativeValueHolder* pThis, NativeValueHolder* _Right_arg)
        {
            map.op_Assign(pThis, _Right_arg);
        }

        /// <summary>
        /// Runs the map destructor in place; the memory itself is not freed here.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void Destroy(NativeValueHolder* pThis)
        {
            map.dtor(pThis);
        }
    }

    [global::Microsoft.VisualC.MiscellaneousBits(64)]
    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeMarker
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void Copy(NativeMarker* pThis, NativeMarker* _Pr2)
        {
        }
    }

    [global::Microsoft.VisualC.MiscellaneousBits(64)]
    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeTraits
    {
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void Relocate(NativeTraits* pThis, NativeTraits* _Pr2)
        {
        }
    }

    [global::Microsoft.VisualC.MiscellaneousBits(64)]
    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeAllocatorBase
    {
        /// <summary>
        /// Treats both structs as pair, so callers must pass memory laid out as a pair.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void Assign(NativeAllocatorBase* pThis, NativeAllocatorBase* _Pr2)
        {
            pair.op_Assign((pair*)pThis, (pair*)_Pr2);
        }
    }

    [global::Microsoft.VisualC.DebugInfoInPDB]
    [global::Microsoft.VisualC.MiscellaneousBits(64)]
    [global::System.Runtime.CompilerServices.NativeCppClass]
    internal struct NativeIterator
    {
        /// <summary>
        /// Calls pair's move operator rather than its assignment, moving from _Pr2 into pThis.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void Move(NativeIterator* pThis, NativeIterator* _Pr2)
        {
            pair.op_Move((pair*)pThis, (pair*)_Pr2);
        }
    }
}
