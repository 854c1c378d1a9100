internal partial class Module {
    /// <summary>
    /// These externs are implemented in unmanaged code. PreserveSig passes each return value
    /// straight through, and SuppressUnmanagedCodeSecurity skips the per-call security stack walk.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("native")]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern uint strlen(sbyte* p0);

    [System.Runtime.InteropServices.DllImport("native")]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern void* memmove(void* p0, void* p1, uint p2);

    [System.Runtime.InteropServices.DllImport("native")]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern int _DllMainCRTStartup(void* p0, uint p1, void* p2);

    [System.Runtime.InteropServices.DllImport("native")]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern void Sleep(uint p0);

    [System.Runtime.InteropServices.DllImport("native")]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern int InterlockedExchange(int* p0, int p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern uint GetCurrentThreadId();

    [System.Runtime.InteropServices.DllImport("native")]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern int ClientToScreen(HWND__* p0, tagPOINT* p1);

    [System.Runtime.InteropServices.DllImport("native")]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern int GetClientRect(HWND__* p0, tagRECT* p1);

    [System.Runtime.InteropServices.DllImport("native")]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern void delete(void* p0);

    /// <summary>
    /// Returns a block of p0 bytes, which UpdateRadar and the string helpers later release with
    /// delete.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("native")]
    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern void* @new(uint p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern void StringBaseDestroy(std._String_base* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static extern int __CxxQueryExceptionSize();

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern int __CxxDetectRethrow(void* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern void StringBaseCleanup(std._String_base* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern void ExceptionDestroy(exception* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern void ReleaseBlock(void* p0);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern exception* ExceptionConstruct(exception* p0, exception* p1);

    [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Unmanaged | System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    [System.Security.SuppressUnmanagedCodeSecurityAttribute()]
    public static unsafe extern exception* ExceptionConstruct(exception* p0);

    /// <summary>
    /// Reads the text stored 12 bytes into the logic_error object through StringData, so the inline
    /// and separate-block cases are handled alike.
    /// </summary>
    public static unsafe sbyte* LogicErrorWhat(std.logic_error* e) {
        return StringData((std.basic_string*)((byte*)e + 12));
    }

    /// <summary>
    /// When the value at offset 24 is 16 or more, offset 4 holds the address of a separate block,
    /// and that block is freed. The reset writes 15 to offset 24, which is below the 16 threshold,
    /// so StringData then reads inline, and the zero at offset 4 makes that inline text empty.
    /// </summary>
    public static unsafe void StringTidy(std.basic_string* e) {
        if (16u <= *(uint*)((byte*)e + 24)) {
            delete((void*)*(int*)((byte*)e + 4));
        }

        *(int*)((byte*)e + 24) = 15;
        *(int*)((byte*)e + 20) = 0;
        *(sbyte*)((byte*)e + 4) = 0;
    }

    /// <summary>
    /// For example, a value of 15 at offset 24 returns e+4 itself, while 31 returns the address
    /// stored at e+4. Addresses are read as 32-bit values, so this holds only in a 32-bit process.
    /// </summary>
    public static unsafe sbyte* StringData(std.basic_string* e) {
        if (16u <= *(uint*)((byte*)e + 24)) {
            return (sbyte*)*(int*)((byte*)e + 4);
        }

        return (sbyte*)((byte*)e + 4);
    }

    /// <summary>
    /// Offset 4 holds the element block address, which is freed only when it is non-zero. Zeroing
    /// offsets 4, 8 and 12 afterwards means a second call frees nothing. All three offsets fall
    /// inside the 16-byte object that UpdateRadar allocates.
    /// </summary>
    public static unsafe void VectorTidy(std.vector* e) {
        uint first = *(uint*)((byte*)e + 4);
        if (first != 0u) {
            delete((void*)first);
        }

        *(int*)((byte*)e + 4) = 0;
        *(int*)((byte*)e + 8) = 0;
        *(int*)((byte*)e + 12) = 0;
    }

    /// <summary>
    /// Sets the empty inline state first so that StringAssign starts from a valid empty string.
    /// strlen counts up to the terminating zero, so _Ptr must point at zero-terminated text.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialNameAttribute()]
    public static unsafe std.basic_string* StringConstruct(std.basic_string* e, sbyte* _Ptr) {
        *(int*)((byte*)e + 24) = 15;
        *(int*)((byte*)e + 20) = 0;
        *(sbyte*)((byte*)e + 4) = 0;
        uint length = strlen(_Ptr);
        StringAssign(e, _Ptr, length);
        return e;
    }

    /// <summary>
    /// Passes the vector pointer itself as the std.allocator argument and returns whatever
    /// UninitializedCopy returns.
    /// </summary>
    public static unsafe RadarItem* VectorUninitializedCopy(std.vector* e, std.vector.const_iterator _First, std.vector.const_iterator _Last, RadarItem* _Ptr) {
        return UninitializedCopy(_First, _Last, _Ptr, (std.allocator*)e);
    }

    public static unsafe RadarItem* UninitializedCopy(std.vector.const_iterator _First, std.vector.const_iterator _Last, RadarItem* _Dest, std.allocator* _Al) {
        return UninitializedCopyNonscalar(_First, _Last, _Dest, _Al, default(std._Nonscalar_ptr_iterator_tag));
    }

    /// <summary>
    /// Copy-constructs e from right: a block of its own from new holds copies of right's items,
    /// and first, last and end are written as 32-bit values at offsets 4, 8 and 12. An empty right
    /// leaves all three zero and allocates nothing.
    /// </summary>
    public static unsafe std.vector* VectorConstruct(std.vector* e, std.vector* right) {
        std.vector.const_iterator first;
        std.vector.const_iterator last;
        *(int*)&first = *(int*)((byte*)right + 4);
        *(int*)&last = *(int*)((byte*)right + 8);
        uint size = (uint)(*(int*)&last - *(int*)&first);
        *(int*)((byte*)e + 4) = 0;
        *(int*)((byte*)e + 8) = 0;
        *(int*)((byte*)e + 12) = 0;
        if (size != 0u) {
            RadarItem* block = (RadarItem*)@new(size);
            *(int*)((byte*)e + 4) = (int)block;
            RadarItem* end = VectorUninitializedCopy(e, first, last, block);
            *(int*)((byte*)e + 8) = (int)end;
            *(int*)((byte*)e + 12) = (int)end;
        }

        return e;
    }

    public static unsafe RadarItem* UninitializedCopyNonscalar(std.vector.const_iterator _First, std.vector.const_iterator _Last, RadarItem* _Dest, std.allocator* _Al, std._Nonscalar_ptr_iterator_tag _Cat) {
        for (RadarItem* item = (RadarItem*)*(int*)&_First; item != (RadarItem*)*(int*)&_Last; item++) {
            *_Dest = *item;
            _Dest++;
        }

        return _Dest;
    }

    /// <summary>
    /// Assigns count chars from ptr: inline below 16, else in a block from new whose capacity is
    /// kept at offset 24 for StringData. The size goes to offset 20 and a zero after the text.
    /// </summary>
    public static unsafe std.basic_string* StringAssign(std.basic_string* e, sbyte* ptr, uint count) {
        sbyte* text = (sbyte*)((byte*)e + 4);
        if (16u <= count) {
            text = (sbyte*)@new(count + 1u);
            memmove(text, ptr, count);
        }

        StringTidy(e);
        if (16u <= count) {
            *(int*)((byte*)e + 4) = (int)text;
            *(int*)((byte*)e + 24) = (int)count;
        }
        else {
            memmove(text, ptr, count);
        }

        *(int*)((byte*)e + 20) = (int)count;
        text[count] = 0;
        return e;
    }

    private static int __lock_handle;
    private static uint __started;

    public static int __crt_dll_initialize() {
        return CrtDllMain(1u);
    }

    public static int __crt_dll_terminate() {
        return CrtDllMain(0u);
    }

    /// <summary>
    /// Runs the C runtime's start-up (reason 1, DLL_PROCESS_ATTACH) once, and its shut-down
    /// (reason 0, DLL_PROCESS_DETACH) once after a start-up, under a spin lock. A call that has
    /// nothing to run returns 1.
    /// </summary>
    private static unsafe int CrtDllMain(uint reason) {
        int result = 1;
        fixed (int* lockHandle = &__lock_handle) {
            while (InterlockedExchange(lockHandle, 1) != 0) {
                Sleep(0u);
            }

            try {
                if (__started != reason) {
                    result = _DllMainCRTStartup((void*)System.Runtime.InteropServices.Marshal.GetHINSTANCE(typeof(Module).Module), reason, null);
                    __started = reason;
                }
            }
            finally {
                InterlockedExchange(lockHandle, 0);
            }
        }

        return result;
    }

}
