namespace std
{
    [global::Microsoft.VisualC.MiscellaneousBits(64)]
    [global::System.Runtime.CompilerServices.NativeCppClass]
    [global::Microsoft.VisualC.DebugInfoInPDB]
    internal struct NativeAllocatorBase
    {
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
        [System.Runtime.CompilerServices.SpecialName]
        public static unsafe void Move(NativeIterator* pThis, NativeIterator* _Pr2)
        {
            unsafe
            {
                pair.op_Move((pair*)pThis, (pair*)_Pr2);
            }
        }
    }
}
