// Written by hand in the FlatBuffers compiler's generated style, for the types that the other
// messages use; no schema ships with it.

namespace cyreto.schema.client
{

using global::System;
using global::System.Collections.Generic;
using global::Google.FlatBuffers;

public struct ScanHeadSpecification : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_25_2_10(); }
  public static ScanHeadSpecification GetRootAsScanHeadSpecification(ByteBuffer _bb) { return GetRootAsScanHeadSpecification(_bb, new ScanHeadSpecification()); }
  public static ScanHeadSpecification GetRootAsScanHeadSpecification(ByteBuffer _bb, ScanHeadSpecification obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public ScanHeadSpecification __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public string ProductStr { get { int o = __p.__offset(4); return o != 0 ? __p.__string(o + __p.bb_pos) : null; } }
#if ENABLE_SPAN_T
  public Span<byte> GetProductStrBytes() { return __p.__vector_as_span<byte>(4, 1); }
#else
  public ArraySegment<byte>? GetProductStrBytes() { return __p.__vector_as_arraysegment(4); }
#endif
  public byte[] GetProductStrArray() { return __p.__vector_as_array<byte>(4); }
  public uint NumberOfCameras { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint NumberOfLasers { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint MaxScanPeriodUs { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint MinScanPeriodUs { get { int o = __p.__offset(12); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint MaxCameraColumns { get { int o = __p.__offset(14); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint MaxCameraRows { get { int o = __p.__offset(16); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint MaxLaserOnTimeUs { get { int o = __p.__offset(18); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint MinLaserOnTimeUs { get { int o = __p.__offset(20); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint MaxCameraExposureUs { get { int o = __p.__offset(22); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint MinCameraExposureUs { get { int o = __p.__offset(24); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint CameraPortToId(int j) { int o = __p.__offset(26); return o != 0 ? __p.bb.GetUint(__p.__vector(o) + j * 4) : (uint)0; }
  public int CameraPortToIdLength { get { int o = __p.__offset(26); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<uint> GetCameraPortToIdBytes() { return __p.__vector_as_span<uint>(26, 4); }
#else
  public ArraySegment<byte>? GetCameraPortToIdBytes() { return __p.__vector_as_arraysegment(26); }
#endif
  public uint[] GetCameraPortToIdArray() { return __p.__vector_as_array<uint>(26); }
  public uint LaserPortToId(int j) { int o = __p.__offset(28); return o != 0 ? __p.bb.GetUint(__p.__vector(o) + j * 4) : (uint)0; }
  public int LaserPortToIdLength { get { int o = __p.__offset(28); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<uint> GetLaserPortToIdBytes() { return __p.__vector_as_span<uint>(28, 4); }
#else
  public ArraySegment<byte>? GetLaserPortToIdBytes() { return __p.__vector_as_arraysegment(28); }
#endif
  public uint[] GetLaserPortToIdArray() { return __p.__vector_as_array<uint>(28); }
  public cyreto.schema.client.ConfigurationGroup? ConfigurationGroups(int j) { int o = __p.__offset(30); return o != 0 ? (cyreto.schema.client.ConfigurationGroup?)(new cyreto.schema.client.ConfigurationGroup()).__assign(__p.__vector(o) + j * 8, __p.bb) : null; }
  public int ConfigurationGroupsLength { get { int o = __p.__offset(30); return o != 0 ? __p.__vector_len(o) : 0; } }
  public cyreto.schema.client.ConfigurationGroupPrimary ConfigurationGroupPrimary { get { int o = __p.__offset(32); return o != 0 ? (cyreto.schema.client.ConfigurationGroupPrimary)__p.bb.GetUshort(o + __p.bb_pos) : cyreto.schema.client.ConfigurationGroupPrimary.INVALID; } }
  public uint MaxConfigurationGroups { get { int o = __p.__offset(34); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint CameraPortCableUpstream { get { int o = __p.__offset(36); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint VersionMinMajor { get { int o = __p.__offset(38); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint VersionMinMinor { get { int o = __p.__offset(40); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint VersionMinPatch { get { int o = __p.__offset(42); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }

  public static Offset<cyreto.schema.client.ScanHeadSpecification> CreateScanHeadSpecification(FlatBufferBuilder builder,
      StringOffset product_strOffset = default(StringOffset),
      uint number_of_cameras = 0,
      uint number_of_lasers = 0,
      uint max_scan_period_us = 0,
      uint min_scan_period_us = 0,
      uint max_camera_columns = 0,
      uint max_camera_rows = 0,
      uint max_laser_on_time_us = 0,
      uint min_laser_on_time_us = 0,
      uint max_camera_exposure_us = 0,
      uint min_camera_exposure_us = 0,
      VectorOffset camera_port_to_idOffset = default(VectorOffset),
      VectorOffset laser_port_to_idOffset = default(VectorOffset),
      VectorOffset configuration_groupsOffset = default(VectorOffset),
      cyreto.schema.client.ConfigurationGroupPrimary configuration_group_primary = cyreto.schema.client.ConfigurationGroupPrimary.INVALID,
      uint max_configuration_groups = 0,
      uint camera_port_cable_upstream = 0,
      uint version_min_major = 0,
      uint version_min_minor = 0,
      uint version_min_patch = 0) {
    builder.StartTable(20);
    ScanHeadSpecification.AddVersionMinPatch(builder, version_min_patch);
    ScanHeadSpecification.AddVersionMinMinor(builder, version_min_minor);
    ScanHeadSpecification.AddVersionMinMajor(builder, version_min_major);
    ScanHeadSpecification.AddCameraPortCableUpstream(builder, camera_port_cable_upstream);
    ScanHeadSpecification.AddMaxConfigurationGroups(builder, max_configuration_groups);
    ScanHeadSpecification.AddConfigurationGroups(builder, configuration_groupsOffset);
    ScanHeadSpecification.AddLaserPortToId(builder, laser_port_to_idOffset);
    ScanHeadSpecification.AddCameraPortToId(builder, camera_port_to_idOffset);
    ScanHeadSpecification.AddMinCameraExposureUs(builder, min_camera_exposure_us);
    ScanHeadSpecification.AddMaxCameraExposureUs(builder, max_camera_exposure_us);
    ScanHeadSpecification.AddMinLaserOnTimeUs(builder, min_laser_on_time_us);
    ScanHeadSpecification.AddMaxLaserOnTimeUs(builder, max_laser_on_time_us);
    ScanHeadSpecification.AddMaxCameraRows(builder, max_camera_rows);
    ScanHeadSpecification.AddMaxCameraColumns(builder, max_camera_columns);
    ScanHeadSpecification.AddMinScanPeriodUs(builder, min_scan_period_us);
    ScanHeadSpecification.AddMaxScanPeriodUs(builder, max_scan_period_us);
    ScanHeadSpecification.AddNumberOfLasers(builder, number_of_lasers);
    ScanHeadSpecification.AddNumberOfCameras(builder, number_of_cameras);
    ScanHeadSpecification.AddProductStr(builder, product_strOffset);
    ScanHeadSpecification.AddConfigurationGroupPrimary(builder, configuration_group_primary);
    return ScanHeadSpecification.EndScanHeadSpecification(builder);
  }

  public static void StartScanHeadSpecification(FlatBufferBuilder builder) { builder.StartTable(20); }
  public static void AddProductStr(FlatBufferBuilder builder, StringOffset productStrOffset) { builder.AddOffset(0, productStrOffset.Value, 0); }
  public static void AddNumberOfCameras(FlatBufferBuilder builder, uint numberOfCameras) { builder.AddUint(1, numberOfCameras, 0); }
  public static void AddNumberOfLasers(FlatBufferBuilder builder, uint numberOfLasers) { builder.AddUint(2, numberOfLasers, 0); }
  public static void AddMaxScanPeriodUs(FlatBufferBuilder builder, uint maxScanPeriodUs) { builder.AddUint(3, maxScanPeriodUs, 0); }
  public static void AddMinScanPeriodUs(FlatBufferBuilder builder, uint minScanPeriodUs) { builder.AddUint(4, minScanPeriodUs, 0); }
  public static void AddMaxCameraColumns(FlatBufferBuilder builder, uint maxCameraColumns) { builder.AddUint(5, maxCameraColumns, 0); }
  public static void AddMaxCameraRows(FlatBufferBuilder builder, uint maxCameraRows) { builder.AddUint(6, maxCameraRows, 0); }
  public static void AddMaxLaserOnTimeUs(FlatBufferBuilder builder, uint maxLaserOnTimeUs) { builder.AddUint(7, maxLaserOnTimeUs, 0); }
  public static void AddMinLaserOnTimeUs(FlatBufferBuilder builder, uint minLaserOnTimeUs) { builder.AddUint(8, minLaserOnTimeUs, 0); }
  public static void AddMaxCameraExposureUs(FlatBufferBuilder builder, uint maxCameraExposureUs) { builder.AddUint(9, maxCameraExposureUs, 0); }
  public static void AddMinCameraExposureUs(FlatBufferBuilder builder, uint minCameraExposureUs) { builder.AddUint(10, minCameraExposureUs, 0); }
  public static void AddCameraPortToId(FlatBufferBuilder builder, VectorOffset cameraPortToIdOffset) { builder.AddOffset(11, cameraPortToIdOffset.Value, 0); }
  public static VectorOffset CreateCameraPortToIdVector(FlatBufferBuilder builder, uint[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddUint(data[i]); return builder.EndVector(); }
  public static VectorOffset CreateCameraPortToIdVectorBlock(FlatBufferBuilder builder, uint[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static VectorOffset CreateCameraPortToIdVectorBlock(FlatBufferBuilder builder, ArraySegment<uint> data) { builder.StartVector(4, data.Count, 4); builder.Add(data); return builder.EndVector(); }
  public static VectorOffset CreateCameraPortToIdVectorBlock(FlatBufferBuilder builder, IntPtr dataPtr, int sizeInBytes) { builder.StartVector(1, sizeInBytes, 1); builder.Add<uint>(dataPtr, sizeInBytes); return builder.EndVector(); }
  public static void StartCameraPortToIdVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddLaserPortToId(FlatBufferBuilder builder, VectorOffset laserPortToIdOffset) { builder.AddOffset(12, laserPortToIdOffset.Value, 0); }
  public static VectorOffset CreateLaserPortToIdVector(FlatBufferBuilder builder, uint[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddUint(data[i]); return builder.EndVector(); }
  public static VectorOffset CreateLaserPortToIdVectorBlock(FlatBufferBuilder builder, uint[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static VectorOffset CreateLaserPortToIdVectorBlock(FlatBufferBuilder builder, ArraySegment<uint> data) { builder.StartVector(4, data.Count, 4); builder.Add(data); return builder.EndVector(); }
  public static VectorOffset CreateLaserPortToIdVectorBlock(FlatBufferBuilder builder, IntPtr dataPtr, int sizeInBytes) { builder.StartVector(1, sizeInBytes, 1); builder.Add<uint>(dataPtr, sizeInBytes); return builder.EndVector(); }
  public static void StartLaserPortToIdVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddConfigurationGroups(FlatBufferBuilder builder, VectorOffset configurationGroupsOffset) { builder.AddOffset(13, configurationGroupsOffset.Value, 0); }
  public static void StartConfigurationGroupsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 4); }
  public static void AddConfigurationGroupPrimary(FlatBufferBuilder builder, cyreto.schema.client.ConfigurationGroupPrimary configurationGroupPrimary) { builder.AddUshort(14, (ushort)configurationGroupPrimary, 0); }
  public static void AddMaxConfigurationGroups(FlatBufferBuilder builder, uint maxConfigurationGroups) { builder.AddUint(15, maxConfigurationGroups, 0); }
  public static void AddCameraPortCableUpstream(FlatBufferBuilder builder, uint cameraPortCableUpstream) { builder.AddUint(16, cameraPortCableUpstream, 0); }
  public static void AddVersionMinMajor(FlatBufferBuilder builder, uint versionMinMajor) { builder.AddUint(17, versionMinMajor, 0); }
  public static void AddVersionMinMinor(FlatBufferBuilder builder, uint versionMinMinor) { builder.AddUint(18, versionMinMinor, 0); }
  public static void AddVersionMinPatch(FlatBufferBuilder builder, uint versionMinPatch) { builder.AddUint(19, versionMinPatch, 0); }
  public static Offset<cyreto.schema.client.ScanHeadSpecification> EndScanHeadSpecification(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<cyreto.schema.client.ScanHeadSpecification>(o);
  }
  public static void FinishScanHeadSpecificationBuffer(FlatBufferBuilder builder, Offset<cyreto.schema.client.ScanHeadSpecification> offset) { builder.Finish(offset.Value); }
  public static void FinishSizePrefixedScanHeadSpecificationBuffer(FlatBufferBuilder builder, Offset<cyreto.schema.client.ScanHeadSpecification> offset) { builder.FinishSizePrefixed(offset.Value); }
  public ScanHeadSpecificationT UnPack() {
    var _o = new ScanHeadSpecificationT();
    this.UnPackTo(_o);
    return _o;
  }
  public void UnPackTo(ScanHeadSpecificationT _o) {
    _o.ProductStr = this.ProductStr;
    _o.NumberOfCameras = this.NumberOfCameras;
    _o.NumberOfLasers = this.NumberOfLasers;
    _o.MaxScanPeriodUs = this.MaxScanPeriodUs;
    _o.MinScanPeriodUs = this.MinScanPeriodUs;
    _o.MaxCameraColumns = this.MaxCameraColumns;
    _o.MaxCameraRows = this.MaxCameraRows;
    _o.MaxLaserOnTimeUs = this.MaxLaserOnTimeUs;
    _o.MinLaserOnTimeUs = this.MinLaserOnTimeUs;
    _o.MaxCameraExposureUs = this.MaxCameraExposureUs;
    _o.MinCameraExposureUs = this.MinCameraExposureUs;
    _o.CameraPortToId = new List<uint>();
    for (var _j = 0; _j < this.CameraPortToIdLength; ++_j) {_o.CameraPortToId.Add(this.CameraPortToId(_j));}
    _o.LaserPortToId = new List<uint>();
    for (var _j = 0; _j < this.LaserPortToIdLength; ++_j) {_o.LaserPortToId.Add(this.LaserPortToId(_j));}
    _o.ConfigurationGroups = new List<cyreto.schema.client.ConfigurationGroupT>();
    for (var _j = 0; _j < this.ConfigurationGroupsLength; ++_j) {_o.ConfigurationGroups.Add(this.ConfigurationGroups(_j).HasValue ? this.ConfigurationGroups(_j).Value.UnPack() : null);}
    _o.ConfigurationGroupPrimary = this.ConfigurationGroupPrimary;
    _o.MaxConfigurationGroups = this.MaxConfigurationGroups;
    _o.CameraPortCableUpstream = this.CameraPortCableUpstream;
    _o.VersionMinMajor = this.VersionMinMajor;
    _o.VersionMinMinor = this.VersionMinMinor;
    _o.VersionMinPatch = this.VersionMinPatch;
  }
  public static Offset<cyreto.schema.client.ScanHeadSpecification> Pack(FlatBufferBuilder builder, ScanHeadSpecificationT _o) {
    if (_o == null) return default(Offset<cyreto.schema.client.ScanHeadSpecification>);
    var _product_str = _o.ProductStr == null ? default(StringOffset) : builder.CreateString(_o.ProductStr);
    var _camera_port_to_id = default(VectorOffset);
    if (_o.CameraPortToId != null) {
      var __camera_port_to_id = _o.CameraPortToId.ToArray();
      _camera_port_to_id = CreateCameraPortToIdVector(builder, __camera_port_to_id);
    }
    var _laser_port_to_id = default(VectorOffset);
    if (_o.LaserPortToId != null) {
      var __laser_port_to_id = _o.LaserPortToId.ToArray();
      _laser_port_to_id = CreateLaserPortToIdVector(builder, __laser_port_to_id);
    }
    var _configuration_groups = default(VectorOffset);
    if (_o.ConfigurationGroups != null) {
      StartConfigurationGroupsVector(builder, _o.ConfigurationGroups.Count);
      for (var _j = _o.ConfigurationGroups.Count - 1; _j >= 0; --_j) { cyreto.schema.client.ConfigurationGroup.Pack(builder, _o.ConfigurationGroups[_j]); }
      _configuration_groups = builder.EndVector();
    }
    return CreateScanHeadSpecification(
      builder,
      _product_str,
      _o.NumberOfCameras,
      _o.NumberOfLasers,
      _o.MaxScanPeriodUs,
      _o.MinScanPeriodUs,
      _o.MaxCameraColumns,
      _o.MaxCameraRows,
      _o.MaxLaserOnTimeUs,
      _o.MinLaserOnTimeUs,
      _o.MaxCameraExposureUs,
      _o.MinCameraExposureUs,
      _camera_port_to_id,
      _laser_port_to_id,
      _configuration_groups,
      _o.ConfigurationGroupPrimary,
      _o.MaxConfigurationGroups,
      _o.CameraPortCableUpstream,
      _o.VersionMinMajor,
      _o.VersionMinMinor,
      _o.VersionMinPatch);
  }
}


}
