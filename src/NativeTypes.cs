/*
 * The native types that Module and the radar pass between them, as the decompiler shows them:
 * opaque structs of the sizes that the 32-bit MSVC layouts give them.
 */
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 4)]
public struct HWND__ {
}

internal struct tagPOINT {
    public int x;
    public int y;
}

internal struct tagRECT {
    public int left;
    public int top;
    public int right;
    public int bottom;
}

/// <summary>
/// One item on the radar at its world position.
/// </summary>
public struct RadarItem {
    public int x;
    public int y;
}

/// <summary>
/// The host's vector of RadarItem, laid out as std.vector.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 16)]
public struct ItemVector {
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 12)]
internal struct exception {
}

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 16)]
internal struct _s__ThrowInfo {
}

namespace std {
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 1)]
    internal struct _String_base {
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 28)]
    internal struct basic_string {
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 16)]
    internal struct vector {
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 4)]
        internal struct const_iterator {
        }
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 1)]
    internal struct allocator {
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 40)]
    internal struct logic_error {
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 1)]
    internal struct _Nonscalar_ptr_iterator_tag {
    }
}
