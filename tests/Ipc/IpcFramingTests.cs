/*
 * Checks that stream framing and JsonSerializer together carry IPC messages intact. WriteMessage
 * and WriteMessageAsync put each payload into its own frame, GetMessagesAsync yields the frames
 * back as byte arrays, and Deserialize turns each one into the class named by its MessageType.
 * ReadAll joins the two halves. The tests cover several writes in a row over a real pipe, frames
 * whose type is unknown or absent, and a broken frame followed by a good one.
 */
using System.IO.Pipes;
using System.Text;
using Quabevia.Licensing.Ipc;
using Quabevia.Licensing.Ipc.Messages;
using Xunit;

namespace Quabevia.Licensing.Tests.Ipc;

public class IpcFramingTests
{
    static readonly JsonSerializer k_Serializer = new JsonSerializer();

    /// <summary>
    /// Reads until the stream ends and deserializes each frame, so it finishes only once the
    /// writing side is closed.
    /// </summary>
    static async Task<List<object>> ReadAll(Stream stream)
    {
        var messages = new List<object>();
        await foreach (var bytes in stream.GetMessagesAsync())
            messages.Add(k_Serializer.Deserialize(bytes, 0, bytes.Length));
        return messages;
    }

    [Fact]
    public async Task MessagesWrittenBackToBackOnAPipeComeBackAsTheirOwnClasses()
    {
        using var server = new AnonymousPipeServerStream(PipeDirection.Out);
        using var client = new AnonymousPipeClientStream(PipeDirection.In, server.ClientSafePipeHandle);
        // Reading starts before any write so that frames are consumed while the server end is
        // still writing.
        var reading = ReadAll(client);

        server.WriteMessage(k_Serializer.Serialize(new ActivationManagementRequest
        {
            Id = "1", Activate = SeatSelection.FromSeats("a", "b"), Deactivate = SeatSelection.AllSeats(), ForceUpdateLicense = true
        }));
        var update = k_Serializer.Serialize(new UpdateLicenseRequestV2 { Id = "2", LicenseTypes = [LicenseTypes.GenesisEntitlement, LicenseTypes.ULF] });
        // The payload is copied in after three leading zero bytes to test the offset and count
        // overload: only the slice should end up in the frame.
        var padded = new byte[update.Length + 3];
        update.CopyTo(padded, 3);
        await server.WriteMessageAsync(padded, 3, update.Length);
        await server.WriteMessageAsync(k_Serializer.Serialize(new UpdateLicenseResponseV2
        {
            Id = "3", ResponseCode = 207, Results = [new SubStatus { Id = "ulf", StatusCode = 200, Message = "done" }]
        }));
        // Closing the writing end ends the stream, which lets ReadAll complete.
        server.Dispose();

        var messages = await reading;

        Assert.Equal(3, messages.Count);
        var activation = Assert.IsType<ActivationManagementRequest>(messages[0]);
        // MessageType is expected to be the class name, filled in by the serializer.
        Assert.Equal(("1", "ActivationManagementRequest", true), (activation.Id, activation.MessageType, activation.ForceUpdateLicense));
        Assert.Equal(["a", "b"], activation.Activate.Ids);
        Assert.True(activation.Deactivate.All);
        var updateRequest = Assert.IsType<UpdateLicenseRequestV2>(messages[1]);
        Assert.Equal([LicenseTypes.GenesisEntitlement, LicenseTypes.ULF], updateRequest.LicenseTypes);
        var response = Assert.IsType<UpdateLicenseResponseV2>(messages[2]);
        Assert.Equal((207, "ulf", 200, "done"),
            (response.ResponseCode, response.Results.Single().Id, response.Results.Single().StatusCode, response.Results.Single().Message));
    }

    [Theory]
    [InlineData("{\"MessageType\":\"NoSuchRequest\",\"Id\":\"7\"}", "NoSuchRequest")]
    [InlineData("{\"Id\":\"7\"}", null)]
    public async Task AFrameWithAnUnknownOrMissingTypeStaysAMessageWithThatType(string json, string expectedType)
    {
        using var stream = new MemoryStream();
        stream.WriteMessage(Encoding.UTF8.GetBytes(json));
        // Rewinds so the frame just written is read back from the start.
        stream.Position = 0;

        // An unknown or missing MessageType still deserializes to a base Message that keeps the
        // type text as read, along with the Id.
        var message = Assert.IsAssignableFrom<Message>((await ReadAll(stream)).Single());

        Assert.Equal((expectedType, "7"), (message.MessageType, message.Id));
    }

    [Fact]
    public async Task AFrameWithBrokenJsonThrowsAndTheNextFrameStillReads()
    {
        using var stream = new MemoryStream();
        stream.WriteMessage(Encoding.UTF8.GetBytes("{\"MessageType\":\"HandshakeRequest\","));
        stream.WriteMessage(k_Serializer.Serialize(new HandshakeRequest { ProtocolVersion = "1.13" }));
        stream.Position = 0;

        // Frames are read as raw bytes without parsing, so a bad JSON payload does not stop the
        // next frame from being found.
        var frames = await stream.GetMessagesAsync().ToListAsync();

        Assert.ThrowsAny<Exception>(() => k_Serializer.Deserialize(frames[0], 0, frames[0].Length));
        Assert.Equal("1.13", Assert.IsType<HandshakeRequest>(k_Serializer.Deserialize(frames[1], 0, frames[1].Length)).ProtocolVersion);
    }
}
