using System;
using System.Collections.Generic;
using Google.FlatBuffers;

namespace cyreto.schema.client
{

using global::System;
using global::System.Collections.Generic;
using global::Google.FlatBuffers;

/// <summary>
/// A packet to pass brightness correction factors to sensors
/// </summary>
public struct BrightnessCorrectionData : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_25_2_10(); }
  public static BrightnessCorrectionData GetRootAsBrightnessCorrectionData(ByteBuffer _bb) { return GetRootAsBrightnessCorrectionData(_bb, new BrightnessCorrectionData()); }
  public static BrightnessCorrectionData GetRootAsBrightnessCorrectionData(ByteBuffer _bb, BrightnessCorrectionData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public BrightnessCorrectionData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public uint CameraPort { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint LaserPort { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public int ImageOffset { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetInt(o + __p.bb_pos) : (int)0; } }
  public float ScaleFactors(int j) { int o = __p.__offset(10); return o != 0 ? __p.bb.GetFloat(__p.__vector(o) + j * 4) : (float)0; }
  public int ScaleFactorsLength { get { int o = __p.__offset(10); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<byte> GetScaleFactorsBytes() { return __p.__vector_as_span<float>(10, 4); }
#else
  public ArraySegment<byte>? GetScaleFactorsBytes() { return __p.__vector_as_arraysegment(10); }
#endif
  public float[] GetScaleFactorsArray() { return __p.__vector_as_array<float>(10); }

  public static Offset<BrightnessCorrectionData> CreateBrightnessCorrectionData(FlatBufferBuilder builder,
      uint camera_port = 0,
      uint laser_port = 0,
      int image_offset = 0,
      VectorOffset scale_factorsOffset = default(VectorOffset)) {
    builder.StartTable(4);
    BrightnessCorrectionData.AddScaleFactors(builder, scale_factorsOffset);
    BrightnessCorrectionData.AddImageOffset(builder, image_offset);
    BrightnessCorrectionData.AddLaserPort(builder, laser_port);
    BrightnessCorrectionData.AddCameraPort(builder, camera_port);
    return BrightnessCorrectionData.EndBrightnessCorrectionData(builder);
  }

  public static void StartBrightnessCorrectionData(FlatBufferBuilder builder) { builder.StartTable(4); }
  public static void AddCameraPort(FlatBufferBuilder builder, uint cameraPort) { builder.AddUint(0, cameraPort, 0); }
  public static void AddLaserPort(FlatBufferBuilder builder, uint laserPort) { builder.AddUint(1, laserPort, 0); }
  public static void AddImageOffset(FlatBufferBuilder builder, int imageOffset) { builder.AddInt(2, imageOffset, 0); }
  public static void AddScaleFactors(FlatBufferBuilder builder, VectorOffset scaleFactorsOffset) { builder.AddOffset(3, scaleFactorsOffset.Value, 0); }
  public static VectorOffset CreateScaleFactorsVector(FlatBufferBuilder builder, float[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddFloat(data[i]); return builder.EndVector(); }
  public static VectorOffset CreateScaleFactorsVectorBlock(FlatBufferBuilder builder, float[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartScaleFactorsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<BrightnessCorrectionData> EndBrightnessCorrectionData(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<BrightnessCorrectionData>(o);
  }
  public BrightnessCorrectionDataT UnPack() {
    var _o = new BrightnessCorrectionDataT();
    this.UnPackTo(_o);
    return _o;
  }
  public void UnPackTo(BrightnessCorrectionDataT _o) {
    _o.CameraPort = this.CameraPort;
    _o.LaserPort = this.LaserPort;
    _o.ImageOffset = this.ImageOffset;
    _o.ScaleFactors = new List<float>();
    for (var _j = 0; _j < this.ScaleFactorsLength; ++_j) {_o.ScaleFactors.Add(this.ScaleFactors(_j));}
  }
  public static Offset<BrightnessCorrectionData> Pack(FlatBufferBuilder builder, BrightnessCorrectionDataT _o) {
    if (_o == null) return default(Offset<BrightnessCorrectionData>);
    var _scale_factors = default(VectorOffset);
    if (_o.ScaleFactors != null) {
      var __scale_factors = _o.ScaleFactors.ToArray();
      _scale_factors = CreateScaleFactorsVector(builder, __scale_factors);
    }
    return CreateBrightnessCorrectionData(
      builder,
      _o.CameraPort,
      _o.LaserPort,
      _o.ImageOffset,
      _scale_factors);
  }
}

/// <summary>
/// A packet containing the parameters a sensor should use to configure its
/// camera and laser during a scan
/// </summary>
public struct CameraLaserConfiguration : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_25_2_10(); }
  public static CameraLaserConfiguration GetRootAsCameraLaserConfiguration(ByteBuffer _bb) { return GetRootAsCameraLaserConfiguration(_bb, new CameraLaserConfiguration()); }
  public static CameraLaserConfiguration GetRootAsCameraLaserConfiguration(ByteBuffer _bb, CameraLaserConfiguration obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public CameraLaserConfiguration __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public uint CameraPort { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint LaserPort { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// The minimum time a laser can be on during the scan
  /// </summary>
  public uint LaserOnTimeMinNs { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// The default time a laser can be on during the scan
  /// </summary>
  public uint LaserOnTimeDefNs { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// The maximum time a laser can be on during the scan
  /// </summary>
  public uint LaserOnTimeMaxNs { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint ScanEndOffsetNs { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  /// <summary>
  /// Orientation of the camera
  /// </summary>
  public CameraOrientation CameraOrientation { get { int o = __p.__offset(16); return o != 0 ? (CameraOrientation)__p.bb.GetUshort(o + __p.bb_pos) : CameraOrientation.UPSTREAM; } }

  public static Offset<CameraLaserConfiguration> CreateCameraLaserConfiguration(FlatBufferBuilder builder,
      uint camera_port = 0,
      uint laser_port = 0,
      uint laser_on_time_min_ns = 0,
      uint laser_on_time_def_ns = 0,
      uint laser_on_time_max_ns = 0,
      uint scan_end_offset_ns = 0,
      CameraOrientation camera_orientation = CameraOrientation.UPSTREAM) {
    builder.StartTable(7);
    CameraLaserConfiguration.AddScanEndOffsetNs(builder, scan_end_offset_ns);
    CameraLaserConfiguration.AddLaserOnTimeMaxNs(builder, laser_on_time_max_ns);
    CameraLaserConfiguration.AddLaserOnTimeDefNs(builder, laser_on_time_def_ns);
    CameraLaserConfiguration.AddLaserOnTimeMinNs(builder, laser_on_time_min_ns);
    CameraLaserConfiguration.AddLaserPort(builder, laser_port);
    CameraLaserConfiguration.AddCameraPort(builder, camera_port);
    CameraLaserConfiguration.AddCameraOrientation(builder, camera_orientation);
    return CameraLaserConfiguration.EndCameraLaserConfiguration(builder);
  }

  public static void StartCameraLaserConfiguration(FlatBufferBuilder builder) { builder.StartTable(7); }
  public static void AddCameraPort(FlatBufferBuilder builder, uint cameraPort) { builder.AddUint(0, cameraPort, 0); }
  public static void AddLaserPort(FlatBufferBuilder builder, uint laserPort) { builder.AddUint(1, laserPort, 0); }
  public static void AddLaserOnTimeMinNs(FlatBufferBuilder builder, uint laserOnTimeMinNs) { builder.AddUint(2, laserOnTimeMinNs, 0); }
  public static void AddLaserOnTimeDefNs(FlatBufferBuilder builder, uint laserOnTimeDefNs) { builder.AddUint(3, laserOnTimeDefNs, 0); }
  public static void AddLaserOnTimeMaxNs(FlatBufferBuilder builder, uint laserOnTimeMaxNs) { builder.AddUint(4, laserOnTimeMaxNs, 0); }
  public static void AddScanEndOffsetNs(FlatBufferBuilder builder, uint scanEndOffsetNs) { builder.AddUint(5, scanEndOffsetNs, 0); }
  public static void AddCameraOrientation(FlatBufferBuilder builder, CameraOrientation cameraOrientation) { builder.AddUshort(6, (ushort)cameraOrientation, 0); }
  public static Offset<CameraLaserConfiguration> EndCameraLaserConfiguration(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<CameraLaserConfiguration>(o);
  }
  public CameraLaserConfigurationT UnPack() {
    var _o = new CameraLaserConfigurationT();
    this.UnPackTo(_o);
    return _o;
  }
  public void UnPackTo(CameraLaserConfigurationT _o) {
    _o.CameraPort = this.CameraPort;
    _o.LaserPort = this.LaserPort;
    _o.LaserOnTimeMinNs = this.LaserOnTimeMinNs;
    _o.LaserOnTimeDefNs = this.LaserOnTimeDefNs;
    _o.LaserOnTimeMaxNs = this.LaserOnTimeMaxNs;
    _o.ScanEndOffsetNs = this.ScanEndOffsetNs;
    _o.CameraOrientation = this.CameraOrientation;
  }
  public static Offset<CameraLaserConfiguration> Pack(FlatBufferBuilder builder, CameraLaserConfigurationT _o) {
    if (_o == null) return default(Offset<CameraLaserConfiguration>);
    return CreateCameraLaserConfiguration(
      builder,
      _o.CameraPort,
      _o.LaserPort,
      _o.LaserOnTimeMinNs,
      _o.LaserOnTimeDefNs,
      _o.LaserOnTimeMaxNs,
      _o.ScanEndOffsetNs,
      _o.CameraOrientation);
  }
}

/// <summary>
/// A pair of cameras and lasers that can be viewed simultaneously to
/// generate a profile.
/// </summary>
public struct ConfigurationGroup : IFlatbufferObject
{
  private Struct __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public void __init(int _i, ByteBuffer _bb) { __p = new Struct(_i, _bb); }
  public ConfigurationGroup __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public uint CameraPort { get { return __p.bb.GetUint(__p.bb_pos + 0); } }
  public uint LaserPort { get { return __p.bb.GetUint(__p.bb_pos + 4); } }

  public static Offset<ConfigurationGroup> CreateConfigurationGroup(FlatBufferBuilder builder, uint CameraPort, uint LaserPort) {
    builder.Prep(4, 8);
    builder.PutUint(LaserPort);
    builder.PutUint(CameraPort);
    return new Offset<ConfigurationGroup>(builder.Offset);
  }
  public ConfigurationGroupT UnPack() {
    var _o = new ConfigurationGroupT();
    this.UnPackTo(_o);
    return _o;
  }
  public void UnPackTo(ConfigurationGroupT _o) {
    _o.CameraPort = this.CameraPort;
    _o.LaserPort = this.LaserPort;
  }
  public static Offset<ConfigurationGroup> Pack(FlatBufferBuilder builder, ConfigurationGroupT _o) {
    if (_o == null) return default(Offset<ConfigurationGroup>);
    return CreateConfigurationGroup(
      builder,
      _o.CameraPort,
      _o.LaserPort);
  }
}

public class BrightnessCorrectionDataT
{
  public uint CameraPort { get; set; }
  public uint LaserPort { get; set; }
  public int ImageOffset { get; set; }
  public List<float> ScaleFactors { get; set; }

  public BrightnessCorrectionDataT() {
    this.CameraPort = 0;
    this.LaserPort = 0;
    this.ImageOffset = 0;
    this.ScaleFactors = null;
  }
}

public class CameraLaserConfigurationT
{
  public uint CameraPort { get; set; }
  public uint LaserPort { get; set; }
  public uint LaserOnTimeMinNs { get; set; }
  public uint LaserOnTimeDefNs { get; set; }
  public uint LaserOnTimeMaxNs { get; set; }
  public uint ScanEndOffsetNs { get; set; }
  public CameraOrientation CameraOrientation { get; set; }

  public CameraLaserConfigurationT() {
    this.CameraPort = 0;
    this.LaserPort = 0;
    this.LaserOnTimeMinNs = 0;
    this.LaserOnTimeDefNs = 0;
    this.LaserOnTimeMaxNs = 0;
    this.ScanEndOffsetNs = 0;
    this.CameraOrientation = CameraOrientation.UPSTREAM;
  }
}

public class ConfigurationGroupT
{
  public uint CameraPort { get; set; }
  public uint LaserPort { get; set; }

  public ConfigurationGroupT() {
    this.CameraPort = 0;
    this.LaserPort = 0;
  }
}


}
