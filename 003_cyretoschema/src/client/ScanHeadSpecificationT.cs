/*
 * Holds a scan head's limits and layout as a plain mutable object and converts it to and from a
 * FlatBuffers byte array. Deserializing wraps the bytes, reads the root table and unpacks its
 * fields into a new instance. Serializing packs this instance through ScanHeadSpecification and
 * finishes the buffer with that table as its root.
 */
namespace cyreto.schema.client
{
    using global::System;
    using global::System.Collections.Generic;
    using global::Google.FlatBuffers;

    public class ScanHeadSpecificationT
    {
      public string ProductStr { get; set; }
      public uint NumberOfCameras { get; set; }
      public uint NumberOfLasers { get; set; }
      public uint MaxScanPeriodUs { get; set; }
      public uint MinScanPeriodUs { get; set; }
      public uint MaxCameraColumns { get; set; }
      public uint MaxCameraRows { get; set; }
      public uint MaxLaserOnTimeUs { get; set; }
      public uint MinLaserOnTimeUs { get; set; }
      public uint MaxCameraExposureUs { get; set; }
      public uint MinCameraExposureUs { get; set; }
      /// <summary>
      /// The list properties start as null rather than empty, so code reading them after
      /// construction must handle null.
      /// </summary>
      public List<uint> CameraPortToId { get; set; }
      public List<uint> LaserPortToId { get; set; }
      public List<ConfigurationGroupT> ConfigurationGroups { get; set; }
      public ConfigurationGroupPrimary ConfigurationGroupPrimary { get; set; }
      public uint MaxConfigurationGroups { get; set; }
      public uint CameraPortCableUpstream { get; set; }
      public uint VersionMinMajor { get; set; }
      public uint VersionMinMinor { get; set; }
      public uint VersionMinPatch { get; set; }

      public ScanHeadSpecificationT() {
        this.ProductStr = null;
        this.NumberOfCameras = 0;
        this.NumberOfLasers = 0;
        this.MaxScanPeriodUs = 0;
        this.MinScanPeriodUs = 0;
        this.MaxCameraColumns = 0;
        this.MaxCameraRows = 0;
        this.MaxLaserOnTimeUs = 0;
        this.MinLaserOnTimeUs = 0;
        this.MaxCameraExposureUs = 0;
        this.MinCameraExposureUs = 0;
        this.CameraPortToId = null;
        this.LaserPortToId = null;
        this.ConfigurationGroups = null;
        // Unlike the numeric fields, which start at zero, this starts at the INVALID member of
        // ConfigurationGroupPrimary.
        this.ConfigurationGroupPrimary = cyreto.schema.client.ConfigurationGroupPrimary.INVALID;
        this.MaxConfigurationGroups = 0;
        this.CameraPortCableUpstream = 0;
        this.VersionMinMajor = 0;
        this.VersionMinMinor = 0;
        this.VersionMinPatch = 0;
      }

      public static ScanHeadSpecificationT DeserializeFromBinary(byte[] fbBuffer) {
        return ScanHeadSpecification.GetRootAsScanHeadSpecification(new ByteBuffer(fbBuffer)).UnPack();
      }
      public byte[] SerializeToBinary() {
        // The builder starts with a 0x10000 (65536) byte buffer and grows it when the packed data
        // needs more.
        var fbb = new FlatBufferBuilder(0x10000);
        ScanHeadSpecification.FinishScanHeadSpecificationBuffer(fbb, ScanHeadSpecification.Pack(fbb, this));
        // The builder fills its buffer from the back. ToSizedArray copies only the written bytes,
        // from the current position to the end, so unused space at the front is dropped.
        return fbb.DataBuffer.ToSizedArray();
      }
    };
}
