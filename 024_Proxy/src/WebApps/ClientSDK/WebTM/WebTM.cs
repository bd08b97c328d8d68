using Proxy.Log;
using Proxy.WebApps.ClientSDK.WebApps;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using static Proxy.WebApps.ClientSDK.WebApps.WebAppGeneric;

namespace Proxy.WebApps.ClientSDK.WebTM
{
    public class WebTM : WebAppGeneric
    {
        /// <summary>
        /// Web app constructor
        /// </summary>
        /// <param name="connectionId">internal client id</param>
        /// <param name="programName">the program/logical unit name</param>
        /// <param name="enduserClientAddr">end user client ip address</param>
        /// <param name="workstationid">the client workstation id</param>
        /// <param name="processid">the client process id</param>
        public WebTM(String connectionId, String programName, String enduserClientAddr, String workstationid, String processid)
            : base(connectionId, WebTMParams, programName, enduserClientAddr, workstationid, processid)
        {
            CurrentOutgoingDataState = new OutgoingDataState(AppParams.OutputBufferSize);
            this.instanceLogger = new InstanceLogger(Debug.Log, this);
        }

        // sizeof(int) is 4, we may need bigger storage for a full data packet
        private byte[] InputBuffer = new byte[CalculateBufferSize(WebTMParams.InputBufferSize)];

        private int CurrentDataSize;                            // amount of valid data contained in stream_data

        private OutgoingDataState CurrentOutgoingDataState;

        private InstanceLogger instanceLogger;

        /// <summary>
        /// These parameters are static and shared by every instance. Protocol version 1 is both the
        /// minimum and the maximum accepted.
        /// </summary>
        private static WebAppParams WebTMParams = new WebAppParams()
        {
            Application = "cTM",
            ReadableStream = Proxy.Mono.Transport.PrxNetClient.Asf.MediumType.Asf_MEDIUM_GUI_WEBTMCLIENT_READ,
            WritableStream = Proxy.Mono.Transport.PrxNetClient.Asf.MediumType.Asf_MEDIUM_GUI_WEBTMCLIENT_WRITE,
            ReadableStreamProtocolVersion = 1,
            MinAcceptedProtocolVersion = 1,
            MaxAcceptedProtocolVersion = 1,
            InputBufferSize = 4096,
            OutputBufferSize = 4096
        };

        /// <summary>
        /// Internal class representing the current outgoing data state.
        /// (Assume all outgoing data from the ws will be protocol messages, which are coded into byte[]'s
        ///  and serilaized to the outgoing_stream)
        /// </summary>
        private class OutgoingDataState
        {
            public Stream OutgoingStream;
            public MemoryStream CachedSerializationStream;
            public int LastError;

            public OutgoingDataState(int outputBufferSize)
            {
                OutgoingStream = null;
                // The stream starts with the configured capacity and expands as needed, because it
                // is created without a fixed buffer.
                CachedSerializationStream = new MemoryStream(outputBufferSize);
                LastError = 0;
            }
        }

        /// <summary>
        /// Process incoming media (usually webapp-specific binary / stream data) from the outgoing media stream
        /// to the internal array buffer, which is then converted to CPMessage and UP by the internal logic
        /// </summary>
        /// <param name="incomingStream">stream to read incoming media from</param>
        /// <param name="cancellationToken">cancellation</param>
        /// <returns>InternalMessageUp of App-specific types</returns>
        protected override async Task<InternalMessageUp> ReadIncomingMediaData(Stream incomingStream, CancellationToken cancellationToken)
        {
            try
            {
                int msgIdx = 0;
                byte msgTypeByte = 0;
                while (true)
                {
                    // is there enough data, if not, get some
                    if (CurrentDataSize < ClientProtocolExt.HeaderSize || msgIdx + ClientProtocolExt.HeaderSize > CurrentDataSize)
                    {
                        int bytesRead = await incomingStream.ReadAsync(InputBuffer, CurrentDataSize, InputBuffer.Length - CurrentDataSize);
                        if (bytesRead == 0)
                        {   // connection closed
                            return new InternalMessageUp(InternalMessageUp.InternalMessageUpType.DisconnectTransport);
                        }
                        CurrentDataSize += bytesRead;
                    }

                    // get the header of the protocol message
                    if (CurrentDataSize >= ClientProtocolExt.HeaderSize)
                    {
                        if (msgIdx == 0)
                        {
                            msgTypeByte = InputBuffer[0];
                            // Byte 0 is the message type and bytes 1..4 are the payload length in
                            // machine byte order. msgIdx is a local, so each call parses the
                            // header again from InputBuffer[0].
                            msgIdx = BitConverter.ToInt32(InputBuffer, 1);
                            // The upper bound keeps msgIdx + HeaderSize from overflowing int in
                            // the size checks below.
                            if (msgIdx < 0 || msgIdx > int.MaxValue - ClientProtocolExt.HeaderSize)
                            {
                                throw new InvalidDataException($"Invalid message length: {msgIdx}");
                            }

                            // grow the buffer if the complete message won't fit into it
                            if (msgIdx + ClientProtocolExt.HeaderSize > InputBuffer.Length)
                            {
                                // Only the CurrentDataSize valid bytes are copied, so the partial
                                // message survives the resize. The buffer never shrinks later.
                                byte[] newBuffer = new byte[CalculateBufferSize(msgIdx + ClientProtocolExt.HeaderSize)];
                                Array.Copy(InputBuffer, 0, newBuffer, 0, CurrentDataSize);
                                InputBuffer = newBuffer;
                                // msgIdx is now non-zero, so the next pass reads more body data
                                // and does not parse the header again.
                                continue;   // already read the header, now check if all data has been read
                            }
                        }
                        // till we have enough data for next message, convert and add to up-queue
                        if (msgIdx + ClientProtocolExt.HeaderSize <= CurrentDataSize)
                        {
                            // The message is deserialized before the shift below, which overwrites
                            // its bytes.
                            CPMessage msg = DeserializeMessage((ClientProtocolExt.MSGTYPE_APPDATA)msgTypeByte, InputBuffer, ClientProtocolExt.HeaderSize, msgIdx);

                            // For example, with a 10-byte payload and 40 bytes buffered, 40 - 10 -
                            // HeaderSize bytes remain. They belong to the next message and are
                            // moved to the front.
                            CurrentDataSize -= msgIdx + ClientProtocolExt.HeaderSize;
                            if (CurrentDataSize > 0)
                                Array.Copy(InputBuffer, msgIdx + ClientProtocolExt.HeaderSize, InputBuffer, 0, CurrentDataSize);

                            return new InternalMessageUp(InternalMessageUp.InternalMessageUpType.DataMessage, msg);
                        }
                    }
                }
            }  // try
            catch (Exception ex)
            {
                // Failures are logged and returned as an Error message, so callers never see this
                // method throw.
                Log.WriteError(2097152UL, "ReadIncomingMediaData Exception: {0}", ex.Message);
                Log.WriteException(2097152UL, ex);
                return new InternalMessageUp(InternalMessageUp.InternalMessageUpType.Error, new WebAppError(ex));
            }
        }

        /// <summary>
        /// Process and forward internal UP CPMessages to the client in a type-specific manner
        /// </summary>
        /// <param name="dataMsg">Internal UP message.</param>
        /// <param name="webSocket">Websocket.</param>
        /// <returns>Task of true.</returns>
        /// <exception cref="ArgumentException">Unknown message: dataMsg missing AttachedObject</exception>
        protected override async Task<bool> ProcessIncomingMediaData(InternalMessageUp dataMsg, WebSocket webSocket)
        {
            // A null AttachedObject throws ArgumentException. An object of another type throws
            // InvalidCastException from the cast.
            CPMessage msg = (CPMessage)dataMsg.AttachedObject ?? throw new ArgumentException("Unknown message: dataMsg missing AttachedObject");

            string msgJson;
            // Only these three types are sent to the client as JSON text. Any other type,
            // including ADTerminalReset, throws.
            switch (msg.msg_type)
            {
                case (byte)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalDataText:
                    msgJson = JsonSerializer.Serialize((CPTerminalDataText)msg);
                    break;
                case (byte)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalConfiguration:
                    msgJson = JsonSerializer.Serialize((CPTerminalConfiguration)msg);
                    break;
                case (byte)ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalError:
                    msgJson = JsonSerializer.Serialize((CPTerminalError)msg);
                    break;
                default:
                    throw new ArgumentException($"Unknown message type: {msg.msg_type}");
            }

            await Send(WebSocketMessageType.Text, Encoding.UTF8.GetBytes(msgJson), webSocket);
            return true;
        }

        /// <summary>
        /// Convert and forward client to client protocol app data text messages
        /// </summary>
        /// <param name="msgDict">JSON data message from the client as dictionary</param>
        /// <param name="webSocket">The websocket</param>
        protected override async Task OnClientAppDataText(Dictionary<string, dynamic> msgDict, WebSocket webSocket)
        {
            int msgType = msgDict[ClientProtocol.MSG_TYPE_NAME].GetInt32();
            // Values below 50 are rejected before the enum switch. A missing key in msgDict throws
            // when it is indexed.
            if (msgType < 50)
            {
                throw new ArgumentException($"Unknown message type: {msgType}");
            }

            // convert the JSON message into its binary representation and serialize it
            byte[] msgBytes;
            switch ((ClientProtocolExt.MSGTYPE_APPDATA)msgType)
            {
                case ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalDataText:
                    msgBytes = new CPTerminalDataText(msgDict["terminal_data_text"].GetString()).Serialize();
                    break;
                case ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalConfiguration:
                    msgBytes = new CPTerminalConfiguration(msgDict["width"].GetInt32(),
                                                           msgDict["height"].GetInt32()).Serialize();
                    break;
                case ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalError:
                    msgBytes = new CPTerminalError(msgDict["error_code"].GetInt32(),
                                                   msgDict["error_text"].GetString()).Serialize();
                    break;
                case ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalReset:
                    msgBytes = new CPTerminalReset().Serialize();
                    break;
                default:
                    throw new ArgumentException($"Unknown message type: {msgType}");
            }

            // reset cached stream and cache size
            CurrentOutgoingDataState.CachedSerializationStream.Position = 0;

            // serializes msgBytes into the cache stream
            using (BinaryWriter writer = new BinaryWriter(CurrentOutgoingDataState.CachedSerializationStream, Encoding.UTF8, true))
            {
                // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix. The
                // stream grows if the message exceeds OutputBufferSize.
                writer.Write(msgBytes);

                CurrentOutgoingDataState.CachedSerializationStream.Position = 0;

                // GetBuffer returns the backing array from index 0 regardless of Position.
                // OutgoingStream must have been set by OnNewOutgoingStream before this point, or
                // this throws.
                await CurrentOutgoingDataState.OutgoingStream.WriteAsync(
                    CurrentOutgoingDataState.CachedSerializationStream.GetBuffer(), 0, msgBytes.Length);
            }
        }

        /// <summary>
        /// The client application data message serialized as byte[] (binary).
        /// </summary>
        /// <param name="message">byte array containing the binary application message from the client</param>
        /// <param name="webSocket">the connected client's web socket</param>
        protected override async Task OnClientAppDataBinary(ArraySegment<byte> message, WebSocket webSocket)
        {
            // reset cached stream and cache size
            if (message.Count > 0 && message.Array != null)
            {
                // An empty segment or one with a null array is dropped without writing anything.
                CurrentOutgoingDataState.CachedSerializationStream.Position = 0;

                // serializes msgBytes into the cache stream
                using (BinaryWriter writer = new BinaryWriter(CurrentOutgoingDataState.CachedSerializationStream, Encoding.UTF8, true))
                {
                    // leaveOpen is true on the writer, so disposing it leaves the cached stream
                    // usable for the next message.
                    writer.Write(message.Array, message.Offset, message.Count);

                    CurrentOutgoingDataState.CachedSerializationStream.Position = 0;

                    await CurrentOutgoingDataState.OutgoingStream.WriteAsync(
                        CurrentOutgoingDataState.CachedSerializationStream.GetBuffer(), 0, message.Count);
                }
            }
        }

        /// <summary>
        /// Handles a new transport / outgoing stream being available, including first startup.
        /// </summary>
        /// <param name="outgoingStream">new available outgoing stream</param>
        protected override void OnNewOutgoingStream(Stream outgoingStream)
        {
            // reset outgoing data state
            if (CurrentOutgoingDataState == null)
            {
                CurrentOutgoingDataState = new OutgoingDataState(AppParams.OutputBufferSize);
            }

            // Only the stream is swapped. The cached serialization stream is kept across
            // transports.
            CurrentOutgoingDataState.OutgoingStream = outgoingStream;
        }

        /// <summary>
        /// Helper to deserialize app specific ClientProtocol message into the respective subclass
        /// </summary>
        /// <param name="msgType">ClientProtocol message type</param>
        /// <param name="buffer">byte buffer containing the complete message</param>
        /// <param name="offset">data offset in buffer</param>
        /// <param name="length">expected length of message data</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">unknown message type</exception>
        private CPMessage DeserializeMessage(ClientProtocolExt.MSGTYPE_APPDATA msgType, byte[] buffer, int offset, int length)
        {
            // ADTerminalReset and any other byte value fall to the default branch. An unknown type
            // arriving from the stream therefore ends the read as an Error message.
            switch (msgType)
            {
                case ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalDataText:
                    return CPTerminalDataText.Deserialize(buffer, offset, length);
                
                case ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalConfiguration:
                    return CPTerminalConfiguration.Deserialize(buffer, offset, length);

                case ClientProtocolExt.MSGTYPE_APPDATA.ADTerminalError:
                    return CPTerminalError.Deserialize(buffer, offset, length);

                default:
                    throw new ArgumentException($"Unknown message type: {msgType}");
            }
        }

        /// <summary> 
        /// Helper createing logger on demand.
        /// </summary> 
        private InstanceLogger Log
        {
            // The logger is created here when it is still null, so logging works even if it runs
            // before the constructor assigns it.
            get { if (this.instanceLogger == null) this.instanceLogger = new InstanceLogger(Debug.Log, this); return (this.instanceLogger); }
        }

    };
}
