// Builds a client connect message, serializes it and prints what it decodes to.
using cyreto.schema.client;

var message = new MessageClientT
{
    Type = MessageType.CONNECT,
    Data = new MessageDataUnion
    {
        Type = MessageData.ConnectData,
        Value = new ConnectDataT { ScanHeadSerial = 1234, ScanHeadId = 0, Notes = new List<string> { "example" } }
    }
};
// Its length is the byte count printed below.
byte[] bytes = message.SerializeToBinary();
var decoded = MessageClientT.DeserializeFromBinary(bytes);
// The union was built as ConnectData, so it is read back as such; ConnectionType is not set above
// and prints as decoded.
var connect = decoded.Data.AsConnectData();
Console.WriteLine($"{bytes.Length} bytes: {decoded.Type} {decoded.Data.Type} serial={connect.ScanHeadSerial} id={connect.ScanHeadId} " +
                  $"type={connect.ConnectionType} notes={string.Join(",", connect.Notes)}");
