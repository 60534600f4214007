using System;
using System.Collections.Generic;
using Google.FlatBuffers;

namespace cyreto.schema.server
{

using global::System;
using global::System.Collections.Generic;
using global::Google.FlatBuffers;

/// <summary>
/// A status packet for scan synchronization
/// </summary>
public struct ScanSyncStatusData : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_25_2_10(); }
  public static ScanSyncStatusData GetRootAsScanSyncStatusData(ByteBuffer _bb) { return GetRootAsScanSyncStatusData(_bb, new ScanSyncStatusData()); }
  public static ScanSyncStatusData GetRootAsScanSyncStatusData(ByteBuffer _bb, ScanSyncStatusData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public ScanSyncStatusData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public ScanSyncStatus? Scansyncs(int j) { int o = __p.__offset(4); return o != 0 ? (ScanSyncStatus?)(new ScanSyncStatus()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int ScansyncsLength { get { int o = __p.__offset(4); return o != 0 ? __p.__vector_len(o) : 0; } }

  public static Offset<ScanSyncStatusData> CreateScanSyncStatusData(FlatBufferBuilder builder,
      VectorOffset scansyncsOffset = default(VectorOffset)) {
    builder.StartTable(1);
    ScanSyncStatusData.AddScansyncs(builder, scansyncsOffset);
    return ScanSyncStatusData.EndScanSyncStatusData(builder);
  }

  public static void StartScanSyncStatusData(FlatBufferBuilder builder) { builder.StartTable(1); }
  public static void AddScansyncs(FlatBufferBuilder builder, VectorOffset scansyncsOffset) { builder.AddOffset(0, scansyncsOffset.Value, 0); }
  public static VectorOffset CreateScansyncsVector(FlatBufferBuilder builder, Offset<ScanSyncStatus>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static VectorOffset CreateScansyncsVectorBlock(FlatBufferBuilder builder, Offset<ScanSyncStatus>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartScansyncsVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static Offset<ScanSyncStatusData> EndScanSyncStatusData(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<ScanSyncStatusData>(o);
  }
  public ScanSyncStatusDataT UnPack() {
    var _o = new ScanSyncStatusDataT();
    this.UnPackTo(_o);
    return _o;
  }
  public void UnPackTo(ScanSyncStatusDataT _o) {
    _o.Scansyncs = new List<ScanSyncStatusT>();
    for (var _j = 0; _j < this.ScansyncsLength; ++_j) {_o.Scansyncs.Add(this.Scansyncs(_j).HasValue ? this.Scansyncs(_j).Value.UnPack() : null);}
  }
  public static Offset<ScanSyncStatusData> Pack(FlatBufferBuilder builder, ScanSyncStatusDataT _o) {
    if (_o == null) return default(Offset<ScanSyncStatusData>);
    var _scansyncs = default(VectorOffset);
    if (_o.Scansyncs != null) {
      var __scansyncs = new Offset<ScanSyncStatus>[_o.Scansyncs.Count];
      for (var _j = 0; _j < __scansyncs.Length; ++_j) { __scansyncs[_j] = ScanSyncStatus.Pack(builder, _o.Scansyncs[_j]); }
      _scansyncs = CreateScansyncsVector(builder, __scansyncs);
    }
    return CreateScanSyncStatusData(
      builder, _scansyncs);
  }
}

public class ScanSyncStatusDataT
{
  public List<ScanSyncStatusT> Scansyncs { get; set; }

  public ScanSyncStatusDataT() {
    this.Scansyncs = null;
  }
}

/// <summary>
/// A status packet received back from a sensor
/// </summary>
public struct StatusData : IFlatbufferObject
{
  private Table __p;
  public ByteBuffer ByteBuffer { get { return __p.bb; } }
  public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_25_2_10(); }
  public static StatusData GetRootAsStatusData(ByteBuffer _bb) { return GetRootAsStatusData(_bb, new StatusData()); }
  public static StatusData GetRootAsStatusData(ByteBuffer _bb, StatusData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
  public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
  public StatusData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

  public uint MinScanPeriodNs { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public ulong GlobalTimeNs { get { int o = __p.__offset(6); return o != 0 ? __p.bb.GetUlong(o + __p.bb_pos) : (ulong)0; } }
  public uint NumPacketsSent { get { int o = __p.__offset(8); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public uint NumProfilesSent { get { int o = __p.__offset(10); return o != 0 ? __p.bb.GetUint(o + __p.bb_pos) : (uint)0; } }
  public long Encoders(int j) { int o = __p.__offset(12); return o != 0 ? __p.bb.GetLong(__p.__vector(o) + j * 8) : (long)0; }
  public int EncodersLength { get { int o = __p.__offset(12); return o != 0 ? __p.__vector_len(o) : 0; } }
#if ENABLE_SPAN_T
  public Span<byte> GetEncodersBytes() { return __p.__vector_as_span<long>(12, 8); }
#else
  public ArraySegment<byte>? GetEncodersBytes() { return __p.__vector_as_arraysegment(12); }
#endif
  public long[] GetEncodersArray() { return __p.__vector_as_array<long>(12); }
  public CameraData? CameraData(int j) { int o = __p.__offset(14); return o != 0 ? (CameraData?)(new CameraData()).__assign(__p.__indirect(__p.__vector(o) + j * 4), __p.bb) : null; }
  public int CameraDataLength { get { int o = __p.__offset(14); return o != 0 ? __p.__vector_len(o) : 0; } }
  public ScanHeadState State { get { int o = __p.__offset(16); return o != 0 ? (ScanHeadState)__p.bb.GetUshort(o + __p.bb_pos) : ScanHeadState.INVALID; } }
  public bool LaserDisabled { get { int o = __p.__offset(18); return o != 0 ? 0!=__p.bb.Get(o + __p.bb_pos) : (bool)false; } }

  public static Offset<StatusData> CreateStatusData(FlatBufferBuilder builder,
      uint min_scan_period_ns = 0,
      ulong global_time_ns = 0,
      uint num_packets_sent = 0,
      uint num_profiles_sent = 0,
      VectorOffset encodersOffset = default(VectorOffset),
      VectorOffset camera_dataOffset = default(VectorOffset),
      ScanHeadState state = ScanHeadState.INVALID,
      bool laser_disabled = false) {
    builder.StartTable(8);
    StatusData.AddGlobalTimeNs(builder, global_time_ns);
    StatusData.AddCameraData(builder, camera_dataOffset);
    StatusData.AddEncoders(builder, encodersOffset);
    StatusData.AddNumProfilesSent(builder, num_profiles_sent);
    StatusData.AddNumPacketsSent(builder, num_packets_sent);
    StatusData.AddMinScanPeriodNs(builder, min_scan_period_ns);
    StatusData.AddState(builder, state);
    StatusData.AddLaserDisabled(builder, laser_disabled);
    return StatusData.EndStatusData(builder);
  }

  public static void StartStatusData(FlatBufferBuilder builder) { builder.StartTable(8); }
  public static void AddMinScanPeriodNs(FlatBufferBuilder builder, uint minScanPeriodNs) { builder.AddUint(0, minScanPeriodNs, 0); }
  public static void AddGlobalTimeNs(FlatBufferBuilder builder, ulong globalTimeNs) { builder.AddUlong(1, globalTimeNs, 0); }
  public static void AddNumPacketsSent(FlatBufferBuilder builder, uint numPacketsSent) { builder.AddUint(2, numPacketsSent, 0); }
  public static void AddNumProfilesSent(FlatBufferBuilder builder, uint numProfilesSent) { builder.AddUint(3, numProfilesSent, 0); }
  public static void AddEncoders(FlatBufferBuilder builder, VectorOffset encodersOffset) { builder.AddOffset(4, encodersOffset.Value, 0); }
  public static VectorOffset CreateEncodersVector(FlatBufferBuilder builder, long[] data) { builder.StartVector(8, data.Length, 8); for (int i = data.Length - 1; i >= 0; i--) builder.AddLong(data[i]); return builder.EndVector(); }
  public static VectorOffset CreateEncodersVectorBlock(FlatBufferBuilder builder, long[] data) { builder.StartVector(8, data.Length, 8); builder.Add(data); return builder.EndVector(); }
  public static void StartEncodersVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(8, numElems, 8); }
  public static void AddCameraData(FlatBufferBuilder builder, VectorOffset cameraDataOffset) { builder.AddOffset(5, cameraDataOffset.Value, 0); }
  public static VectorOffset CreateCameraDataVector(FlatBufferBuilder builder, Offset<CameraData>[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
  public static VectorOffset CreateCameraDataVectorBlock(FlatBufferBuilder builder, Offset<CameraData>[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
  public static void StartCameraDataVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
  public static void AddState(FlatBufferBuilder builder, ScanHeadState state) { builder.AddUshort(6, (ushort)state, 0); }
  public static void AddLaserDisabled(FlatBufferBuilder builder, bool laserDisabled) { builder.AddBool(7, laserDisabled, false); }
  public static Offset<StatusData> EndStatusData(FlatBufferBuilder builder) {
    int o = builder.EndTable();
    return new Offset<StatusData>(o);
  }
  public StatusDataT UnPack() {
    var _o = new StatusDataT();
    this.UnPackTo(_o);
    return _o;
  }
  public void UnPackTo(StatusDataT _o) {
    _o.MinScanPeriodNs = this.MinScanPeriodNs;
    _o.GlobalTimeNs = this.GlobalTimeNs;
    _o.NumPacketsSent = this.NumPacketsSent;
    _o.NumProfilesSent = this.NumProfilesSent;
    _o.Encoders = new List<long>();
    for (var _j = 0; _j < this.EncodersLength; ++_j) {_o.Encoders.Add(this.Encoders(_j));}
    _o.CameraData = new List<CameraDataT>();
    for (var _j = 0; _j < this.CameraDataLength; ++_j) {_o.CameraData.Add(this.CameraData(_j).HasValue ? this.CameraData(_j).Value.UnPack() : null);}
    _o.State = this.State;
    _o.LaserDisabled = this.LaserDisabled;
  }
  public static Offset<StatusData> Pack(FlatBufferBuilder builder, StatusDataT _o) {
    if (_o == null) return default(Offset<StatusData>);
    var _encoders = default(VectorOffset);
    if (_o.Encoders != null) {
      var __encoders = _o.Encoders.ToArray();
      _encoders = CreateEncodersVector(builder, __encoders);
    }
    var _camera_data = default(VectorOffset);
    if (_o.CameraData != null) {
      var __camera_data = new Offset<CameraData>[_o.CameraData.Count];
      for (var _j = 0; _j < __camera_data.Length; ++_j) { __camera_data[_j] = schema.server.CameraData.Pack(builder, _o.CameraData[_j]); }
      _camera_data = CreateCameraDataVector(builder, __camera_data);
    }
    return CreateStatusData(
      builder,
      _o.MinScanPeriodNs,
      _o.GlobalTimeNs,
      _o.NumPacketsSent,
      _o.NumProfilesSent,
      _encoders,
      _camera_data,
      _o.State,
      _o.LaserDisabled);
  }
}

public class StatusDataT
{
  public uint MinScanPeriodNs { get; set; }
  public ulong GlobalTimeNs { get; set; }
  public uint NumPacketsSent { get; set; }
  public uint NumProfilesSent { get; set; }
  public List<long> Encoders { get; set; }
  public List<CameraDataT> CameraData { get; set; }
  public ScanHeadState State { get; set; }
  public bool LaserDisabled { get; set; }

  public StatusDataT() {
    this.MinScanPeriodNs = 0;
    this.GlobalTimeNs = 0;
    this.NumPacketsSent = 0;
    this.NumProfilesSent = 0;
    this.Encoders = null;
    this.CameraData = null;
    this.State = ScanHeadState.INVALID;
    this.LaserDisabled = false;
  }
}


}
