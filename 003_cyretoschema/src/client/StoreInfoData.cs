/*
 * Reads and writes a stored record as a FlatBuffers table, and converts it to and from the mutable
 * StoreInfoDataT. The record holds a timestamp, a list of note strings, a store type and a tagged
 * union payload. The struct is a view over a ByteBuffer: each getter looks up its field's vtable
 * slot and falls back to a default when that field was not written. Pack builds the strings, the
 * notes vector and the union payload first, then opens the table and adds the fields.
 */
namespace cyreto.schema.client
{

using global::System;
using global::System.Collections.Generic;
using global::Google.FlatBuffers;

    public struct StoreInfoData : IFlatbufferObject
    {
      private Table __p;
      public ByteBuffer ByteBuffer { get { return __p.bb; } }
      public static void ValidateVersion() { FlatBufferConstants.FLATBUFFERS_25_2_10(); }
      public static StoreInfoData GetRootAsStoreInfoData(ByteBuffer _bb) { return GetRootAsStoreInfoData(_bb, new StoreInfoData()); }
      /// <summary>
      /// The four bytes at Position hold the root table's offset relative to that position, so
      /// Position is added back to get the absolute start.
      /// </summary>
      public static StoreInfoData GetRootAsStoreInfoData(ByteBuffer _bb, StoreInfoData obj) { return (obj.__assign(_bb.GetInt(_bb.Position) + _bb.Position, _bb)); }
      public void __init(int _i, ByteBuffer _bb) { __p = new Table(_i, _bb); }
      public StoreInfoData __assign(int _i, ByteBuffer _bb) { __init(_i, _bb); return this; }

      /// <summary>
      /// Vtable slots run 4, 6, 8, 10, 12 for field indices 0 to 4 (4 + 2 × index). A result of 0
      /// means the field was not written.
      /// </summary>
      public long TimestampS { get { int o = __p.__offset(4); return o != 0 ? __p.bb.GetLong(o + __p.bb_pos) : (long)0; } }
      /// <summary>
      /// Each vector element is a 4-byte offset to a string, so element j sits j * 4 bytes past the
      /// vector start.
      /// </summary>
      public string Notes(int j) { int o = __p.__offset(6); return o != 0 ? __p.__string(__p.__vector(o) + j * 4) : null; }
      public int NotesLength { get { int o = __p.__offset(6); return o != 0 ? __p.__vector_len(o) : 0; } }
      public StoreType Type { get { int o = __p.__offset(8); return o != 0 ? (StoreType)__p.bb.GetUshort(o + __p.bb_pos) : StoreType.ALIGNMENT; } }
      public StoreData DataType { get { int o = __p.__offset(10); return o != 0 ? (StoreData)__p.bb.Get(o + __p.bb_pos) : StoreData.NONE; } }
      public TTable? Data<TTable>() where TTable : struct, IFlatbufferObject { int o = __p.__offset(12); return o != 0 ? (TTable?)__p.__union<TTable>(o + __p.bb_pos) : null; }
      /// <summary>
      /// Calls Value on the nullable result, which throws InvalidOperationException when the data
      /// field is absent, so check DataType first.
      /// </summary>
      public StoreAlignmentData DataAsStoreAlignmentData() { return Data<StoreAlignmentData>().Value; }
      public StoreMappleCorrectionData DataAsStoreMappleCorrectionData() { return Data<StoreMappleCorrectionData>().Value; }

      public static Offset<StoreInfoData> CreateStoreInfoData(FlatBufferBuilder builder,
          long timestamp_s = 0,
          VectorOffset notesOffset = default(VectorOffset),
          StoreType type = StoreType.ALIGNMENT,
          StoreData data_type = StoreData.NONE,
          int dataOffset = 0) {
        // Fields are added largest first: the 8-byte long, then the 4-byte offsets, then the
        // 2-byte ushort and finally the 1-byte tag. This order keeps alignment padding small.
        builder.StartTable(5);
        StoreInfoData.AddTimestampS(builder, timestamp_s);
        StoreInfoData.AddData(builder, dataOffset);
        StoreInfoData.AddNotes(builder, notesOffset);
        StoreInfoData.AddType(builder, type);
        StoreInfoData.AddDataType(builder, data_type);
        return StoreInfoData.EndStoreInfoData(builder);
      }

      public static void StartStoreInfoData(FlatBufferBuilder builder) { builder.StartTable(5); }
      public static void AddTimestampS(FlatBufferBuilder builder, long timestampS) { builder.AddLong(0, timestampS, 0); }
      public static void AddNotes(FlatBufferBuilder builder, VectorOffset notesOffset) { builder.AddOffset(1, notesOffset.Value, 0); }
      /// <summary>
      /// The builder writes back to front, so offsets are added from the last element down, which
      /// keeps element 0 first when the vector is read.
      /// </summary>
      public static VectorOffset CreateNotesVector(FlatBufferBuilder builder, StringOffset[] data) { builder.StartVector(4, data.Length, 4); for (int i = data.Length - 1; i >= 0; i--) builder.AddOffset(data[i].Value); return builder.EndVector(); }
      public static VectorOffset CreateNotesVectorBlock(FlatBufferBuilder builder, StringOffset[] data) { builder.StartVector(4, data.Length, 4); builder.Add(data); return builder.EndVector(); }
      public static void StartNotesVector(FlatBufferBuilder builder, int numElems) { builder.StartVector(4, numElems, 4); }
      public static void AddType(FlatBufferBuilder builder, StoreType type) { builder.AddUshort(2, (ushort)type, 0); }
      public static void AddDataType(FlatBufferBuilder builder, StoreData dataType) { builder.AddByte(3, (byte)dataType, 0); }
      public static void AddData(FlatBufferBuilder builder, int dataOffset) { builder.AddOffset(4, dataOffset, 0); }
      public static Offset<StoreInfoData> EndStoreInfoData(FlatBufferBuilder builder) {
        int o = builder.EndTable();
        return new Offset<StoreInfoData>(o);
      }
      public StoreInfoDataT UnPack() {
        var _o = new StoreInfoDataT();
        this.UnPackTo(_o);
        return _o;
      }
      public void UnPackTo(StoreInfoDataT _o) {
        _o.TimestampS = this.TimestampS;
        // Notes is always replaced with a new list, so an absent vector unpacks as an empty list
        // rather than null.
        _o.Notes = new List<string>();
        for (var _j = 0; _j < this.NotesLength; ++_j) {_o.Notes.Add(this.Notes(_j));}
        _o.Type = this.Type;
        _o.Data = new StoreDataUnion();
        _o.Data.Type = this.DataType;
        // Only the listed tags are unpacked. NONE or an unknown tag leaves Data.Value null, while
        // Data.Type keeps the raw tag.
        switch (this.DataType) {
          case StoreData.StoreAlignmentData: _o.Data.Value = this.Data<StoreAlignmentData>().HasValue ? this.Data<StoreAlignmentData>().Value.UnPack() : null; break;
          case StoreData.StoreMappleCorrectionData: _o.Data.Value = this.Data<StoreMappleCorrectionData>().HasValue ? this.Data<StoreMappleCorrectionData>().Value.UnPack() : null; break;
          default: break;
        }
      }
      public static Offset<StoreInfoData> Pack(FlatBufferBuilder builder, StoreInfoDataT _o) {
        if (_o == null) return default(Offset<StoreInfoData>);
        var _notes = default(VectorOffset);
        // The strings and the notes vector must exist before CreateStoreInfoData starts the table,
        // because the builder cannot build nested objects while a table is open.
        if (_o.Notes != null) {
          var __notes = new StringOffset[_o.Notes.Count];
          for (var _j = 0; _j < __notes.Length; ++_j) { __notes[_j] = builder.CreateString(_o.Notes[_j]); }
          _notes = CreateNotesVector(builder, __notes);
        }
        var _data_type = _o.Data == null ? StoreData.NONE : _o.Data.Type;
        // The union payload is packed before the table for the same reason. A null Data gives tag
        // NONE and offset 0.
        var _data = _o.Data == null ? 0 : StoreDataUnion.Pack(builder, _o.Data);
        return CreateStoreInfoData(
          builder,
          _o.TimestampS,
          _notes,
          _o.Type,
          _data_type,
          _data);
      }
    }

    public class StoreInfoDataT
    {
      public long TimestampS { get; set; }
      public List<string> Notes { get; set; }
      public StoreType Type { get; set; }
      public StoreDataUnion Data { get; set; }

      /// <summary>
      /// With Notes and Data left null, Pack writes no notes vector and a NONE tag. Unpacking that
      /// buffer later gives an empty Notes list.
      /// </summary>
      public StoreInfoDataT() {
        this.TimestampS = 0;
        this.Notes = null;
        this.Type = StoreType.ALIGNMENT;
        this.Data = null;
      }
    }


}
