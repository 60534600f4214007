/*
 * Pairs a StoreData tag with an untyped payload object, so a union field can be held in unpacked
 * form and packed back according to its tag.
 */
namespace cyreto.schema.client
{
  using global::System;
  using global::System.Collections.Generic;
  using global::Google.FlatBuffers;

  public class StoreDataUnion
  {
    public StoreData Type { get; set; }
    public object Value { get; set; }

    public StoreDataUnion() {
      this.Type = StoreData.NONE;
      this.Value = null;
    }

    /// <summary>
    /// Uses an as cast, so a payload of another type gives null instead of throwing.
    /// </summary>
    public T As<T>() where T : class {
      return this.Value as T;
    }

    public StoreAlignmentDataT AsStoreAlignmentData() { return this.As<StoreAlignmentDataT>(); }
    public StoreMappleCorrectionDataT AsStoreMappleCorrectionData() { return this.As<StoreMappleCorrectionDataT>(); }

    public static int Pack(FlatBufferBuilder builder, StoreDataUnion _o) {
      switch (_o.Type) {
        case StoreData.StoreAlignmentData: return StoreAlignmentData.Pack(builder, _o.AsStoreAlignmentData()).Value;
        case StoreData.StoreMappleCorrectionData: return StoreMappleCorrectionData.Pack(builder, _o.AsStoreMappleCorrectionData()).Value;
        // NONE and any unlisted tag give offset 0, which StoreInfoData.AddData skips as equal to
        // its default.
        default: return 0;
      }
    }
  }
}
