/*
 * Bridges SDK direct-protocol requests to the base communication module. AsynchronousTransaction
 * turns a Modbus protocol object into a ModBusTransactionInfo, submits it through
 * CommModule.TransactionRequest with this object as the response target, and marks the caller's
 * status WORKING or ERROR. The SDK status and the protocol object travel inside a
 * CommServerContextInfo attached to the transaction. This lets OnTransactionResponse later write
 * the reply data and error code back into that same protocol object and set the status to DONE or
 * ERROR. HART and PROFIBUS DPV1 responses pass through without action here, and synchronous
 * transactions and exclusive access are accepted as calls but do nothing.
 */
using System;

using SDKTYPELIBLib;
using CWBaseDefinitions;
using CWGenericBase;

namespace CWGenericXPBase
{
    /// <summary>
    /// Acts as the ISDKCommServer that SDK clients attach to; CommModule, through which every
    /// transaction here is sent, comes from the base class.
    /// </summary>
    public class SDKCommServer : CWBaseCommunicationBypass, ISDKCommServer
    {
        /// <summary>
        /// Set by Attach and reset to null by Detach; no other member here reads or writes it.
        /// </summary>
        private ISDKCommClient _CommClient = null;

        /// <summary>
        /// Context attached to each Modbus transaction so the response handler can find the SDK
        /// status object and the protocol object to fill; all three values are fixed by the
        /// constructor and read-only afterwards.
        /// </summary>
        public class CommServerContextInfo :  BaseContextInfo
        {
            private ISDKAsyncStatus _AsyncStatus = null;
            /// <summary>
            /// Stays UNDEFINED unless the constructor is given another protocol; a response
            /// carrying UNDEFINED matches no case in OnTransactionResponse and changes nothing.
            /// </summary>
            private DIRECT_PROTOCOL _Protocol = DIRECT_PROTOCOL.UNDEFINED;
            private Object _ProtocolData = null;

            public ISDKAsyncStatus AsyncStatus
            {
                get { return _AsyncStatus; }
            }

            public DIRECT_PROTOCOL Protocol
            {
                get { return _Protocol; }
            }

            public Object ProtocolData
            {
                get { return _ProtocolData; }
            }

            /// <summary>
            /// Constructor for the Context for Direct Protocol
            /// <param name="pStatus">Async Status</param>
            /// <param name="ProtocolData">Protocol Data as Object</param>
            /// <param name="protocol">Protocol type</param>
            /// </summary>
            public CommServerContextInfo(ISDKAsyncStatus pStatus, Object protocolData, DIRECT_PROTOCOL protocol)
            {
                _Protocol = protocol;
                // Stores the reference to the caller's protocol object itself, so the reply
                // written in OnTransactionResponse lands in the object the SDK client passed in.
                _ProtocolData = protocolData;
                _AsyncStatus = pStatus;
            }
        }

        // iss076 start
        public enum DIRECT_PROTOCOL
        {
            UNDEFINED,
            HART,
            PB_DPV1,
            MODBUS,
        }
        // iss076 end
        
        public SDKCommServer(CWBaseComm baseComm)
            : base(baseComm)
	    { }

        /// <summary>
        /// Called by the communication module when a transaction sent with this object as target
        /// completes; the context cast relies on AsynchronousTransaction attaching a
        /// CommServerContextInfo to every transaction it builds.
        /// </summary>
        public override void OnTransactionResponse(BaseTransactionInfo TBaseInfo)
        {
            CommServerContextInfo locCtxInfo = (CommServerContextInfo)TBaseInfo.ContextInfo;

            // iss076 start
            switch (locCtxInfo.Protocol)
            {
                // hart communication is handled internally
                case DIRECT_PROTOCOL.HART:
                    break;

                // dpv1 communication is handled internally
                case DIRECT_PROTOCOL.PB_DPV1:
                    break;

                case DIRECT_PROTOCOL.MODBUS:
                    try
                    {
                        // Only Modbus requests reach here with MODBUS protocol; both casts throw
                        // if the response or context data have another type, and the catch then
                        // ends the request in ERROR, as does a reply that cannot be converted.
                        ModBusTransactionInfo tinfo = (ModBusTransactionInfo)TBaseInfo;
                        ISDKMODBUSProtocol protocol = (ISDKMODBUSProtocol)locCtxInfo.ProtocolData;

                        // convert only if not MEI
                        if (tinfo.ModbusCommandType != MODBUS_COMMAND.GETMODICODENTITY)
                          protocol.ReplyData = BaseFunctions.ConvertByteArrayToUInt16Array(tinfo.DataResponse);
                        else
                          protocol.ReplyData = tinfo.DataResponse;

                        // Result is set to true and Status to DONE whatever ErrorCode holds, so
                        // the caller has to inspect ErrorCode itself to tell the outcome.
                        protocol.ErrorCode = tinfo.ModbusErrorCode;
                        // Result is assigned before Status, so a caller that polls Status for DONE
                        // finds Result already set.
                        locCtxInfo.AsyncStatus.Result = true;
                        locCtxInfo.AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_DONE;
                    }
                    catch
                    {
                        // Result is left as it was; only Status reports the failure.
                        locCtxInfo.AsyncStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_ERROR;
                    }
                    break;

            }
            // iss076 end
        }

        /// <summary>
        /// Block state changes need no handling here; completion is reported per transaction
        /// through OnTransactionResponse.
        /// </summary>
        public override void OnTransactionBlockStateChange(TransactionBlock TBlock, TBLOCK_STATE blockState)
        { }

        #region ISDKCommServer Implementation

        /// <summary>
        /// Stores the client reference; attaching again replaces the previous one.
        /// </summary>
        public void Attach(ISDKCommClient pCommClient)
        {
            _CommClient = pCommClient;
        }

        public void Detach()
        {
            _CommClient = null;
        }

        public void RequestExclusive(ISDKAsyncStatus pStatus)
        { }  // not supported

        public void ReleaseExclusive()
        { }  // not supported

        public void OnPreparedToReleaseCommServer()
        { }

        /// <summary>
        /// The HART cast decides the branch, and the Modbus path runs only when data is not an
        /// ISDKHProtocol. On that path the status ends in ERROR on any failure before submission,
        /// or in WORKING when CommModule accepts the transaction, and OnTransactionResponse
        /// finishes it later.
        /// </summary>
        public void AsynchronousTransaction(ISDKAsyncStatus pStatus, Object data)
        {
          ISDKHProtocol HartProtocol = null;
          // A null data casts to a null interface without throwing, so it reaches the Modbus
          // branch; there reading CommandType on the null reference throws, and the catch sets
          // ERROR.
          try
          {
            HartProtocol = (ISDKHProtocol)data;
          }
          catch
          {
            HartProtocol = null;
          }

          if (HartProtocol == null)
          {
            ISDKMODBUSProtocol MODBUSProtocol = null;
            
            try
            {
              // If data is neither HART nor Modbus, this cast throws and the catch reports ERROR.
              MODBUSProtocol = (ISDKMODBUSProtocol)data;
              // Stays UNSENT when the command type matches no case; then no transaction is built
              // and the request ends in ERROR.
              MODBUS_COMMAND ModBusCommand = MODBUS_COMMAND.UNSENT;
              // Maps the SDK command type onto the internal command enum; a value outside the
              // listed cases leaves UNSENT.
              switch ((enumSDKModBusCommandType)MODBUSProtocol.CommandType)
              {
                case enumSDKModBusCommandType.SDK_MODBUS_ADRESSEDVENDORCOMMAND:
                  ModBusCommand = MODBUS_COMMAND.LOCALSPECIFIC;
                  break;
                case enumSDKModBusCommandType.SDK_MODBUS_READHOLDINGREGISTER:
                  ModBusCommand = MODBUS_COMMAND.RHOLDREG;
                  break;
                case enumSDKModBusCommandType.SDK_MODBUS_READINPUTREGISTER:
                  ModBusCommand = MODBUS_COMMAND.RIREG;
                  break;
                case enumSDKModBusCommandType.SDK_MODBUS_WRITEHOLDINGREGISTER:
                  ModBusCommand = MODBUS_COMMAND.WHOLDREG;
                  break;
                case enumSDKModBusCommandType.SDK_MODBUS_WRITEMULTIPLEHOLDING:
                  ModBusCommand = MODBUS_COMMAND.WMHOLDREG;
                  break;
                case enumSDKModBusCommandType.SDK_MODBUS_READMULTIPLEHOLDING:
                  ModBusCommand = MODBUS_COMMAND.RMHOLDREG;
                  break;
                case enumSDKModBusCommandType.SDK_MODBUS_GETMODBUSIDENTITY:
                  ModBusCommand = MODBUS_COMMAND.GETMODICODENTITY;
                  break;
                case enumSDKModBusCommandType.SDK_MODBUS_GETCOMMEVENTCOUNTER:
                  ModBusCommand = MODBUS_COMMAND.GETCOMMCOUNTER;
                  break;
              }

              ModBusTransactionInfo tinfo = null;
              // Picks the ModBusTransactionInfo constructor by command. Identity and multiple-read
              // requests use the code-byte form, the single read and vendor command send start and
              // quantity without payload, and all other commands also send RequestData.
              switch (ModBusCommand)
              {
                // The identity request sends MEIType as its code byte and RequestData as raw
                // bytes, matching the raw bytes that OnTransactionResponse hands back unconverted
                // for this command.
                case MODBUS_COMMAND.GETMODICODENTITY:
                  // Convert.ToByte throws when the bus address does not fit a byte, for example
                  // 300, and the outer catch turns that into ERROR; the same holds in every branch
                  // below.
                  tinfo = new ModBusTransactionInfo(null
                                                   ,Convert.ToByte(CommModule.BusAddress)
                                                   ,(byte)MODBUSProtocol.MEIType
                                                   ,(byte[])MODBUSProtocol.RequestData
                                                   ,new CommServerContextInfo(pStatus, data, DIRECT_PROTOCOL.MODBUS));
                  break;
                // Sends SubFunction as the code byte; RequestData must be a UInt16 array, which is
                // converted to bytes.
                case MODBUS_COMMAND.RMHOLDREG:
                  tinfo = new ModBusTransactionInfo(null
                                                   ,Convert.ToByte(CommModule.BusAddress)
                                                   ,(byte)MODBUSProtocol.SubFunction
                                                   ,BaseFunctions.ConvertUInt16ArrayToByteArray((UInt16[])MODBUSProtocol.RequestData)
                                                   ,new CommServerContextInfo(pStatus, data, DIRECT_PROTOCOL.MODBUS));
                  break;
                // tinfo stays null, so the submission below is skipped and the ERROR set here is
                // final.
                case MODBUS_COMMAND.UNSENT:
                  pStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_ERROR;
                  break;
                // These carry only start register and quantity; RequestData is not read.
                case MODBUS_COMMAND.RHOLDREG:
                case MODBUS_COMMAND.LOCALSPECIFIC:
                  tinfo = new ModBusTransactionInfo(null
                                                   ,ModBusCommand
                                                   ,Convert.ToByte(CommModule.BusAddress)
                                                   ,(UInt16)MODBUSProtocol.RegisterStart
                                                   ,(UInt16)MODBUSProtocol.RegisterQuantity
                                                   ,null
                                                   ,new CommServerContextInfo(pStatus, data, DIRECT_PROTOCOL.MODBUS));
                  break;
                default:
                                    // All remaining commands, the writes and the event counter
                                    // among them, need RequestData as UInt16[]; any other type
                                    // throws, and the catch reports ERROR.
                                    tinfo = new ModBusTransactionInfo(null
                                                   ,ModBusCommand
                                                   ,Convert.ToByte(CommModule.BusAddress)
                                                   ,(UInt16)MODBUSProtocol.RegisterStart
                                                   ,(UInt16)MODBUSProtocol.RegisterQuantity
                                                   ,BaseFunctions.ConvertUInt16ArrayToByteArray((UInt16[])MODBUSProtocol.RequestData)
                                                   ,new CommServerContextInfo(pStatus, data, DIRECT_PROTOCOL.MODBUS));
                  break;
              }
              // Submitted with this as the response target, so the result arrives in
              // OnTransactionResponse; a refused request ends in ERROR at once.
              if (tinfo != null)
                if (CommModule.TransactionRequest(tinfo, this))
                  pStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_WORKING;
                else
                  pStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_ERROR;
            }
            catch
            {
              MODBUSProtocol = null;
              // Cast failures, conversion failures and exceptions from building or submitting the
              // transaction all end here and are reported alike as ERROR.
              pStatus.Status = enumSDKAsyncStatus.SDK_ASYNC_STATUS_ERROR;
            }
          }
        }

        public void SynchronousTransaction(ISDKAsyncStatus pStatus, Object data)
        {
          // synchronous calls are not supported
        }
#endregion

    }
}
