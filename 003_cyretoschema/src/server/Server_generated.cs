// Written by hand in the FlatBuffers compiler's generated style, for the types that the other
// messages use; no schema ships with it.

namespace cyreto.schema.server
{

using global::System;
using global::System.Collections.Generic;
using global::Google.FlatBuffers;

/// <summary>
/// Values are stored as their numbers; keep existing ones when adding types.
/// </summary>
public enum ScanHeadType : ushort
{
  INVALID = 0,
  JS50WX = 1,
  JS50WSC = 2,
};

/// <summary>
/// Values are stored as their numbers; keep existing ones when adding states.
/// </summary>
public enum ScanHeadState : ushort
{
  INVALID = 0,
  IDLE = 1,
  CONNECTED = 2,
  SCANNING = 3,
};

public struct CameraData : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_25_2_10(); }
  public static CameraData GetRootAsCameraData(ByteBuffer _bb) { return GetRootAsCameraData(_bb, new CameraData()); }
  public static CameraData GetRootAsCameraData(ByteBuffer _bb, CameraData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public CameraData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  /// <summary>
  /// Slot 0's entry sits at vtable offset 4, after the vtable's two size fields; a 0 there means
  /// the field is absent and the getter returns 0.
  /// </summary>
  public uint Camera { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }

  public static Offset<CameraData> CreateCameraData(FlatBufferBuilder builder,
      uint camera = 0) {
    // StartTable(1) reserves one vtable slot, matching the single AddCamera call.
    builder.StartTable(1);
    CameraData.AddCamera(builder, camera);
    return CameraData.EndCameraData(builder);
  }

  public static void StartCameraData(FlatBufferBuilder builder) { builder.StartTable(1); }
  /// <summary>
  /// With 0 as the default, a camera of 0 is left out of the buffer unless the builder forces
  /// defaults, and reads back as 0 all the same.
  /// </summary>
  public static void AddCamera(FlatBufferBuilder builder, uint camera) { builder.AddUint(0, camera, 0); }
  public static Offset<CameraData> EndCameraData(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<CameraData>(o);
  }
  public CameraDataT UnPack() {
    var _o = new CameraDataT();
    this.UnPackTo(_o);
    return _o;
  }
  public void UnPackTo(CameraDataT _o) {
    _o.Camera = this.Camera;
  }
  /// <summary>
  /// Null gives the default offset 0 rather than an empty table.
  /// </summary>
  public static Offset<CameraData> Pack(FlatBufferBuilder builder, CameraDataT _o) {
    if (_o == null) return default(Offset<CameraData>);
    return CreateCameraData(
      builder,
      _o.Camera);
  }
}

public class CameraDataT
{
  public uint Camera { get; set; }

  /// <summary>
  /// Camera starts at 0, the same value an absent field reads as.
  /// </summary>
  public CameraDataT() {
    this.Camera = 0;
  }
}


}
