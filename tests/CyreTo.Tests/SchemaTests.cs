/*
 * Checks that FlatBuffers object-API types (the T-suffixed classes) come back unchanged after a
 * pack and an unpack. Client messages and discovery tables use their own SerializeToBinary and
 * DeserializeFromBinary. Store and server tables go by hand through FlatBufferBuilder: Pack,
 * Finish, GetRootAs, then UnPack. A union needs both its Type tag and its Value set, and the value
 * is read back through the As accessor that matches the tag.
 */
using cyreto.schema.client;
using cyreto.schema.server;
using Google.FlatBuffers;
using Xunit;

namespace CyreTo.Tests;

/// <summary>S1 and S2: the wire messages survive a pack and an unpack.</summary>
public class SchemaTests
{
    [Fact]
    public void ClientMessagesRoundTrip()
    {
        // MessageType is written with its namespace so the client enum is used; both schema
        // namespaces are imported here.
        var connect = new MessageClientT
        {
            Type = cyreto.schema.client.MessageType.CONNECT,
            Data = new MessageDataUnion
            {
                Type = MessageData.ConnectData,
                Value = new ConnectDataT { ScanHeadSerial = 1234, ScanHeadId = 2, Notes = new List<string> { "a", "bc" } }
            }
        };
        var back = MessageClientT.DeserializeFromBinary(connect.SerializeToBinary());
        Assert.Equal(cyreto.schema.client.MessageType.CONNECT, back.Type);
        Assert.Equal(MessageData.ConnectData, back.Data.Type);
        var data = back.Data.AsConnectData();
        Assert.Equal((1234u, 2u), (data.ScanHeadSerial, data.ScanHeadId));
        // String vectors keep their element order.
        Assert.Equal(new[] { "a", "bc" }, data.Notes);

        // Only the union is set here, so Type keeps its default and the start time alone is
        // checked.
        var start = new MessageClientT { Data = new MessageDataUnion { Type = MessageData.ScanStartData, Value = new ScanStartDataT { StartTimeNs = 99 } } };
        Assert.Equal(99ul, MessageClientT.DeserializeFromBinary(start.SerializeToBinary()).Data.AsScanStartData().StartTimeNs);

        var image = new MessageClientT
        {
            Data = new MessageDataUnion
            {
                Type = MessageData.ImageRequestData,
                Value = new ImageRequestDataT { CameraPort = 1, LaserPort = 2, CameraExposureNs = 5000, ImageDataType = ImageDataType.RAW_IMAGE }
            }
        };
        var request = MessageClientT.DeserializeFromBinary(image.SerializeToBinary()).Data.AsImageRequestData();
        Assert.Equal((1u, 2u, 5000u, ImageDataType.RAW_IMAGE), (request.CameraPort, request.LaserPort, request.CameraExposureNs, request.ImageDataType));

        // Even a discovery message with every field at its default deserializes to an object, not
        // to null.
        var discovery = MessageClientDiscoveryT.DeserializeFromBinary(new MessageClientDiscoveryT().SerializeToBinary());
        Assert.NotNull(discovery);

        // Covers a vector of nested tables and a uint vector inside one specification table.
        var spec = new ScanHeadSpecificationT { ProductStr = "JS-50 WX", NumberOfCameras = 2, CameraPortToId = new List<uint> { 0, 1 },
            ConfigurationGroups = new List<ConfigurationGroupT> { new ConfigurationGroupT { CameraPort = 1, LaserPort = 0 } },
            ConfigurationGroupPrimary = ConfigurationGroupPrimary.CAMERA };
        var specBack = ScanHeadSpecificationT.DeserializeFromBinary(spec.SerializeToBinary());
        Assert.Equal(("JS-50 WX", 2u, 1u, ConfigurationGroupPrimary.CAMERA), (specBack.ProductStr, specBack.NumberOfCameras, specBack.ConfigurationGroups[0].CameraPort, specBack.ConfigurationGroupPrimary));
        Assert.Equal(new uint[] { 0, 1 }, specBack.CameraPortToId);
    }

    [Fact]
    public void StoreInfoCarriesEachStoreMember()
    {
        var alignment = new StoreDataUnion { Type = StoreData.StoreAlignmentData,
            Value = new StoreAlignmentDataT { CameraOrientation = CameraOrientation.DOWNSTREAM, CameraPort = 1, XOffset = 1.5, Roll = -2 } };
        var mapple = new StoreDataUnion { Type = StoreData.StoreMappleCorrectionData,
            Value = new StoreMappleCorrectionDataT { LaserPort = 3, YOffset = 0.25, FitError = 0.5f } };

        var a = RoundTrip(new StoreInfoDataT { TimestampS = 7, Notes = new List<string> { "n" }, Type = StoreType.ALIGNMENT, Data = alignment }).Data.AsStoreAlignmentData();
        // Roll is given as the int -2 and is stored as a double, so it is compared with -2.0.
        Assert.Equal((CameraOrientation.DOWNSTREAM, 1u, 1.5, -2.0), (a.CameraOrientation, a.CameraPort, a.XOffset, a.Roll));
        var m = RoundTrip(new StoreInfoDataT { Type = StoreType.MAPPLE_CORRECTION, Data = mapple });
        Assert.Equal(StoreType.MAPPLE_CORRECTION, m.Type);
        // FitError is a float field, so it is compared as 0.5f and not as a double.
        Assert.Equal((3u, 0.25, 0.5f), (m.Data.AsStoreMappleCorrectionData().LaserPort, m.Data.AsStoreMappleCorrectionData().YOffset, m.Data.AsStoreMappleCorrectionData().FitError));
    }

    /// <summary>
    /// Pack writes the table and returns its offset, and Finish marks that offset as the root.
    /// SizedByteArray copies only the bytes in use, because the builder fills its buffer from the
    /// end and grows past the 256 it starts with. GetRootAs then reads the table back, and UnPack
    /// rebuilds the object.
    /// </summary>
    private static StoreInfoDataT RoundTrip(StoreInfoDataT store)
    {
        var fbb = new FlatBufferBuilder(256);
        fbb.Finish(StoreInfoData.Pack(fbb, store).Value);
        return StoreInfoData.GetRootAsStoreInfoData(new ByteBuffer(fbb.SizedByteArray())).UnPack();
    }

    [Fact]
    public void ServerMessagesRoundTrip()
    {
        var fbb = new FlatBufferBuilder(256);
        // The encoders include a negative value, so signed 64-bit values must survive the trip.
        fbb.Finish(StatusData.Pack(fbb, new StatusDataT { GlobalTimeNs = 42, Encoders = new List<long> { -1, 5 }, State = ScanHeadState.SCANNING,
            CameraData = new List<CameraDataT> { new CameraDataT { Camera = 0 }, new CameraDataT { Camera = 1 } } }).Value);
        var status = StatusData.GetRootAsStatusData(new ByteBuffer(fbb.SizedByteArray())).UnPack();
        Assert.Equal((42ul, ScanHeadState.SCANNING), (status.GlobalTimeNs, status.State));
        Assert.Equal(new long[] { -1, 5 }, status.Encoders);
        Assert.Equal(new uint[] { 0, 1 }, status.CameraData.Select(c => c.Camera));

        // A fresh builder is used, because the old one already holds a finished root.
        fbb = new FlatBufferBuilder(256);
        fbb.Finish(ProfileData.Pack(fbb, new ProfileDataT { CameraPort = 1, ValidPoints = 2,
            Points = new List<ProfilePointT> { new ProfilePointT { X = -10, Y = 20, Brightness = 300 }, new ProfilePointT { X = 11, Y = -21 } } }).Value);
        var profile = ProfileData.GetRootAsProfileData(new ByteBuffer(fbb.SizedByteArray())).UnPack();
        Assert.Equal((1u, 2u), (profile.CameraPort, profile.ValidPoints));
        // The second point never sets Brightness, so it comes back as the default 0.
        Assert.Equal(new (short, short, ushort)[] { (-10, 20, 300), (11, -21, 0) }, profile.Points.Select(p => (p.X, p.Y, p.Brightness)));

        var discovery = MessageServerDiscoveryT.DeserializeFromBinary(new MessageServerDiscoveryT { SerialNumber = 1001, VersionMajor = 16,
            Type = ScanHeadType.JS50WX, TypeStr = "JS-50 WX", State = ScanHeadState.IDLE }.SerializeToBinary());
        Assert.Equal((1001u, 16u, ScanHeadType.JS50WX, "JS-50 WX", ScanHeadState.IDLE),
            (discovery.SerialNumber, discovery.VersionMajor, discovery.Type, discovery.TypeStr, discovery.State));
    }
}
