/*
 * Describes the 64-bit load configuration directory as a table of twenty named, typed fields that
 * the base Utils.Header can read from a SafePointer. The static constructor builds that table
 * once, GetFields hands it to the base class, and Create produces a new instance over another
 * pointer.
 */
namespace ManagedMD {
using System;

public class ImageLoadConfigDirectory64 : Utils.Header
{
    public ImageLoadConfigDirectory64(Utils.SafePointer sp) : base(sp) { }

    public ImageLoadConfigDirectory64() { }

    public enum Fields
    {
        Size, TimeDateStamp, MajorVersion, MinorVersion, GlobalFlagsClear, GlobalFlagsSet, CriticalSectionDefaultTimeout, DeCommitFreeBlockThreshold, DeCommitTotalFreeThreshold, LockPrefixTable, MaximumAllocationSize, VirtualMemoryThreshold, ProcessAffinityMask, ProcessHeapFlags, CSDVersion, Reserved1, EditList, SecurityCookie, SEHandlerTable, SEHandlerCount
    };
    
    /// <summary>
    /// Shared by every instance and filled only by the static constructor; its length of 20 matches
    /// the Fields enum, and entry i is the field that enum member i names.
    /// </summary>
    private static Utils.Header.FieldInfo [] m_Fields = new Utils.Header.FieldInfo[20];
    
    static ImageLoadConfigDirectory64()
    {
        // Post-incremented on each call, so each ShiftOffset call gets the index of the entry
        // assigned just before it. Field 1 passes 0, field 2 passes 1, and so on up to field 19,
        // which passes 18.
        int offset = 0;

        // Size is pinned at offset 0 and has no predecessor, so it is the only entry built without
        // ShiftOffset.
        m_Fields[0] = new Utils.Header.FieldInfo(0, "Size", Utils.Type.INT32, 1);
        // The entries must be assigned in ascending order, because each call is passed the array
        // and the index of the entry just set.
        m_Fields[1] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "TimeDateStamp", Utils.Type.UINT32, 1);
        m_Fields[2] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "MajorVersion", Utils.Type.UINT16, 1);
        m_Fields[3] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "MinorVersion", Utils.Type.UINT16, 1);
        m_Fields[4] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "GlobalFlagsClear", Utils.Type.UINT32, 1);
        m_Fields[5] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "GlobalFlagsSet", Utils.Type.UINT32, 1);
        m_Fields[6] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "CriticalSectionDefaultTimeout", Utils.Type.UINT32, 1);
        m_Fields[7] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "DeCommitFreeBlockThreshold", Utils.Type.UINT64, 1);
        m_Fields[8] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "DeCommitTotalFreeThreshold", Utils.Type.UINT64, 1);
        m_Fields[9] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "LockPrefixTable", Utils.Type.UINT64, 1);
        m_Fields[10] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "MaximumAllocationSize", Utils.Type.UINT64, 1);
        m_Fields[11] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "VirtualMemoryThreshold", Utils.Type.UINT64, 1);
        m_Fields[12] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "ProcessAffinityMask", Utils.Type.UINT64, 1);
        m_Fields[13] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "ProcessHeapFlags", Utils.Type.UINT32, 1);
        m_Fields[14] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "CSDVersion", Utils.Type.UINT16, 1);
        m_Fields[15] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "Reserved1", Utils.Type.UINT16, 1);
        m_Fields[16] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "EditList", Utils.Type.UINT64, 1);
        m_Fields[17] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "SecurityCookie", Utils.Type.UINT64, 1);
        m_Fields[18] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "SEHandlerTable", Utils.Type.UINT64, 1);
        m_Fields[19] = new Utils.Header.FieldInfo(ShiftOffset(m_Fields, offset++), "SEHandlerCount", Utils.Type.UINT64, 1);
    } 

    /// <summary>
    /// Returns the shared static array itself, not a copy.
    /// </summary>
    protected override Utils.Header.FieldInfo [] GetFields()
    {
        return m_Fields;
    }

    /// <summary>
    /// Builds a separate instance over the given pointer; the instance this is called on is not
    /// changed.
    /// </summary>
    public override Utils.Header Create(Utils.SafePointer sp)
    {
        return new ImageLoadConfigDirectory64(sp);
    }

} // class ImageLoadConfigDirectory64


} // namespace ManagedMD
