// Written by hand in the FlatBuffers compiler's generated style, for the types that the other
// messages use; no schema ships with it.

namespace cyreto.schema.client
{

using global::System;
using global::System.Collections.Generic;
using global::Google.FlatBuffers;

/// <summary>
/// Values are stored as their numbers, so existing ones must keep their numbers; adding new names
/// at the end leaves older buffers readable.
/// </summary>
public enum MessageType : ushort
{
  NONE = 0,
  CONNECT = 1,
  DISCONNECT = 2,
  SCAN_START = 3,
  SCAN_STOP = 4,
};

/// <summary>
/// Byte-backed, unlike the ushort enums around it, so its values must stay within 0 to 255;
/// ScanConfigurationData and WindowConfigurationData below share names with two of its members.
/// </summary>
public enum MessageData : byte
{
  NONE = 0,
  ConnectData = 1,
  ScanConfigurationData = 2,
  WindowConfigurationData = 3,
  ImageRequestData = 4,
  MappleRequestData = 5,
  ProfileRequestData = 6,
  ExclusionMaskData = 7,
  BrightnessCorrectionData = 8,
  ScanStartData = 9,
  StoreInfoData = 10,
  ScanSyncConfigurationData = 11,
};

public enum StoreType : ushort
{
  ALIGNMENT = 0,
  MAPPLE_CORRECTION = 1,
};

public enum StoreData : byte
{
  NONE = 0,
  StoreAlignmentData = 1,
  StoreMappleCorrectionData = 2,
};

public enum ConnectionType : ushort
{
  NORMAL = 0,
};

public enum CameraOrientation : ushort
{
  UPSTREAM = 0,
  DOWNSTREAM = 1,
};

public enum ImageDataType : ushort
{
  MERGED_MASK_IMAGE = 0,
  RAW_IMAGE = 1,
};

/// <summary>
/// INVALID is 0, which ScanHeadSpecification.ConfigurationGroupPrimary returns when the field is
/// absent, so a reader cannot tell a missing field from one set to INVALID.
/// </summary>
public enum ConfigurationGroupPrimary : ushort
{
  INVALID = 0,
  CAMERA = 1,
  LASER = 2,
};

/// <summary>
/// A table with no fields: it gets a vtable with no slots, and UnPack and Pack move no data.
/// </summary>
public struct ScanConfigurationData : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_25_2_10(); }
  public static ScanConfigurationData GetRootAsScanConfigurationData(ByteBuffer _bb) { return GetRootAsScanConfigurationData(_bb, new ScanConfigurationData()); }
  /// <summary>
  /// The 32-bit value at Position is the root table's offset from Position; with Position 8 holding
  /// 12, the table starts at byte 20.
  /// </summary>
  public static ScanConfigurationData GetRootAsScanConfigurationData(ByteBuffer _bb, ScanConfigurationData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  /// <summary>
  /// Being a struct, this returns a copy with __p set, so callers must use the returned value
  /// rather than expect the variable they called it on to change.
  /// </summary>
  public ScanConfigurationData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public static Offset<ScanConfigurationData> CreateScanConfigurationData(FlatBufferBuilder builder) {
    builder.StartTable(0);
    return ScanConfigurationData.EndScanConfigurationData(builder);
  }

  public static void StartScanConfigurationData(FlatBufferBuilder builder) { builder.StartTable(0); }
  /// <summary>
  /// EndTable writes the vtable and returns the table's offset, which a caller passes to a parent's
  /// Add call or to the builder's Finish.
  /// </summary>
  public static Offset<ScanConfigurationData> EndScanConfigurationData(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<ScanConfigurationData>(o);
  }
  public ScanConfigurationDataT UnPack() {
    var _o = new ScanConfigurationDataT();
    this.UnPackTo(_o);
    return _o;
  }
  public void UnPackTo(ScanConfigurationDataT _o) {
  }
  public static Offset<ScanConfigurationData> Pack(FlatBufferBuilder builder, ScanConfigurationDataT _o) {
    // A null object gives the default offset of 0; a parent that adds it with AddOffset's default
    // of 0 then leaves its field out.
    if (_o == null) return default(Offset<ScanConfigurationData>);
    return CreateScanConfigurationData(builder);
  }
}

/// <summary>
/// Object form of the table, empty like it; the constructor sets nothing.
/// </summary>
public class ScanConfigurationDataT
{

  public ScanConfigurationDataT() {
  }
}

/// <summary>
/// Same empty layout as ScanConfigurationData; any field added must also be added to Create,
/// UnPackTo, Pack and the object form.
/// </summary>
public struct WindowConfigurationData : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_25_2_10(); }
  public static WindowConfigurationData GetRootAsWindowConfigurationData(ByteBuffer _bb) { return GetRootAsWindowConfigurationData(_bb, new WindowConfigurationData()); }
  public static WindowConfigurationData GetRootAsWindowConfigurationData(ByteBuffer _bb, WindowConfigurationData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public WindowConfigurationData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public static Offset<WindowConfigurationData> CreateWindowConfigurationData(FlatBufferBuilder builder) {
    builder.StartTable(0);
    return WindowConfigurationData.EndWindowConfigurationData(builder);
  }

  public static void StartWindowConfigurationData(FlatBufferBuilder builder) { builder.StartTable(0); }
  public static Offset<WindowConfigurationData> EndWindowConfigurationData(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<WindowConfigurationData>(o);
  }
  public WindowConfigurationDataT UnPack() {
    var _o = new WindowConfigurationDataT();
    this.UnPackTo(_o);
    return _o;
  }
  public void UnPackTo(WindowConfigurationDataT _o) {
  }
  public static Offset<WindowConfigurationData> Pack(FlatBufferBuilder builder, WindowConfigurationDataT _o) {
    if (_o == null) return default(Offset<WindowConfigurationData>);
    return CreateWindowConfigurationData(builder);
  }
}

public class WindowConfigurationDataT
{

  public WindowConfigurationDataT() {
  }
}


}
