/*
 * Wraps the target's parameter, list and bootloader datagrams in one pattern. Each method takes
 * the static ComLock, sends a request addressed to Settings.SerialAddress through the caller's
 * ComV3, waits for the reply, and repeats up to com.Retries times until a reply the method accepts
 * arrives. Every attempt feeds the shared _pollOkCounter/_pollKoCounter statistics. An exception
 * thrown by the channel is logged and reported as ERROR_COM_PORT instead of propagating. Because
 * the lock is static and is also taken by the wrappers in Target.cs, at most one exchange runs at
 * a time across all Target instances.
 */
namespace Target
{
    using Norlania.Com;
    using Norlania.Ul;
    using System;
    using System.Threading;
    using System.Windows.Forms;

    partial class Target
    {
        // Protects communication with targets
        private static readonly SemaphoreSlim ComLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Lets a caller hold ComLock across a sequence of raw ComV3 exchanges, so no wrapper can
        /// slip a request in between. It must be balanced by exactly one Ext_ComUnlock. Calling any
        /// wrapper of this class from the same thread in the meantime blocks for ever, because
        /// SemaphoreSlim is not reentrant.
        /// </summary>
        public static void Ext_ComLock()
        {
            ComLock.Wait();
        }

        public static void Ext_ComUnlock()
        {
            // Releasing without a matching Ext_ComLock or wrapper Wait throws
            // SemaphoreFullException, since the semaphore's maximum count is 1.
            ComLock.Release();
        }

        // list commands

        public enum ListCmdType
        {
            /// <summary>
            /// Each value is sent as the cmd byte of ListCmd through a plain cast, so these numbers
            /// are the codes put on the wire.
            /// </summary>
            QUERY_N = 0x00,
            FORMAT = 0x01,
            QUERY_FORMAT_STATUS = 0x02,
            CLEAR_FORMAT_STATUS = 0x03,
            QUERY_UPDATE_STATUS = 0x04,
            CLEAR_UPDATE_STATUS = 0x05
        }

        // read/write of parameters

        public Norlania.Com.ReplyResult Param16_WriteValue(ComV3 com, ushort par_number, ushort par_value, bool save_all, byte table)
        {
            // Stays OK when com.Retries is zero or less. The loop then never runs, and the caller
            // gets OK with nothing sent.
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                bool done = false;

                // An accepted reply ends the loop. The list below includes the parameter save,
                // load and verify codes because they are answers from the target; they count as
                // good polls and are returned rather than retried. Any other result bumps
                // _pollKoCounter and the request is sent again. If every attempt fails, the result
                // of the last one is returned.
                for (int t = 0; t < com.Retries; t++)
                {
                    com.Param16_WriteValue_Request(Settings.SerialAddress, par_number, par_value, save_all, table);
                    ret = com.Param16_WriteValue_WaitReply(Settings.SerialAddress, par_number, out ushort readBackValue);
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_PAR_VERIFY_VALUE) ||
                             (ret == ReplyResult.ERROR_PARSAVE_SUCCESS) || (ret == ReplyResult.ERROR_PARSAVE_LIST_SIZE) || (ret == ReplyResult.ERROR_PARSAVE_VERIFY) || (ret == ReplyResult.ERROR_PARSAVE_RECAP) ||
                             (ret == ReplyResult.ERROR_PARLOAD_SUCCESS) || (ret == ReplyResult.ERROR_PARLOAD_NOT_INIT) || (ret == ReplyResult.ERROR_PARLOAD_NOT_AVAIL) || (ret == ReplyResult.ERROR_PARLOAD_VERSION))
                    {
                        done = true;
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }

                // Returning here still runs the finally block, so ComLock is released on this path
                // as on the others.
                return ret;
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"Param16_WriteValue exception", ex);
                // An exception from the request or the wait ends the retries at once. It counts as
                // one failed poll, and the caller sees ERROR_COM_PORT.
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// Same locking, retry and acceptance rules as Param16_WriteValue; only the value width and
        /// the request/reply pair differ.
        /// </summary>
        public Norlania.Com.ReplyResult Param32_WriteValue(ComV3 com, ushort par_number, uint par_value, bool save_all, byte table)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                bool done = false;
                for (int t = 0; t < com.Retries; t++)
                {
                    com.Param32_WriteValue_Request(Settings.SerialAddress, par_number, par_value, save_all, table);
                    ret = com.Param32_WriteValue_WaitReply(Settings.SerialAddress, par_number, out uint readBackValue);
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_PAR_VERIFY_VALUE) ||
                             (ret == ReplyResult.ERROR_PARSAVE_SUCCESS) || (ret == ReplyResult.ERROR_PARSAVE_LIST_SIZE) || (ret == ReplyResult.ERROR_PARSAVE_VERIFY) || (ret == ReplyResult.ERROR_PARSAVE_RECAP) ||
                             (ret == ReplyResult.ERROR_PARLOAD_SUCCESS) || (ret == ReplyResult.ERROR_PARLOAD_NOT_INIT) || (ret == ReplyResult.ERROR_PARLOAD_NOT_AVAIL) || (ret == ReplyResult.ERROR_PARLOAD_VERSION))
                    {
                        done = true;
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"Param32_WriteValue exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult Param_ReadData(ComV3 com, byte info_kind, ushort first_par, byte npars, byte table, ComV3.ParamData[] data)
        {
            ReplyResult ret = ReplyResult.OK;
            // Asking for no parameters returns OK immediately, without taking the lock or touching
            // data.
            if (npars < 1)
            {
                return ret;
            }

            ComLock.Wait();
            try
            {
                bool done = false;

                for (int t = 0; t < com.Retries; t++)
                {
                    // The setting is read on every attempt and picks the 32-bit or the 16-bit
                    // datagram pair. Request and reply of one attempt therefore always use the
                    // same width.
                    if (AppSet.WorkingUse32bitPar)
                    {
                        com.Param32_ReadData_Request(Settings.SerialAddress, info_kind, first_par, npars, table);
                        ret = com.Param32_ReadData_WaitReply(Settings.SerialAddress, info_kind, first_par, npars, data);
                    }
                    else
                    { 
                        com.Param16_ReadData_Request(Settings.SerialAddress, info_kind, first_par, npars, table);
                        ret = com.Param16_ReadData_WaitReply(Settings.SerialAddress, info_kind, first_par, npars, data);
                    }

                    // A wrong readback count or rejected arguments is the target's definitive
                    // answer. It ends the retries like OK, and the caller interprets it.
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_PAR_READBACK_NUMBER) ||
                        (ret == ReplyResult.ERROR_PAR_ARGS))
                    {
                        done = true;
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"ParamReadData exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        // generic command to a list given a list number (0-->N-1), cmd, and a 'data' 16bit info
        public ReplyResult ListCmd(ComV3 com, byte list_n, ListCmdType cmd, bool list_is_16bit, out ushort data)
        {
            // data is zeroed first because it is an out parameter and must hold a value even when
            // an exception interrupts the exchange.
            ReplyResult ret = ReplyResult.OK;
            data = 0;

            ComLock.Wait();
            try
            {
                bool done = false;

                for (int t = 0; t < com.Retries; t++)
                {
                    com.ListCmd_Request(Settings.SerialAddress, list_n, (byte)cmd, list_is_16bit);
                    ret = com.ListCmd_WaitReply(Settings.SerialAddress, list_n, (byte)cmd, list_is_16bit, out data);
                    // Format busy, fail, timeout and unknown-list are replies to the command
                    // itself, so they end the retries and are handed back with whatever data the
                    // reply carried.
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_LIST_FMT_BUSY) || 
                        (ret == ReplyResult.ERROR_LIST_FMT_FAIL) || (ret == ReplyResult.ERROR_LIST_FMT_FAIL_TIMEOUT) || 
                        (ret == ReplyResult.ERROR_LIST_UNKNOWN)) 
                    {
                        done = true;
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }

                return ret;
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"ListCmd exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }


        /// <summary>
        /// buffer receives nbyte bytes of record n_record of list list_n. The list width selects
        /// the 16-bit or the 8-bit datagram, which differ in how the record number is carried.
        /// </summary>
        public ReplyResult ListReadData(ComV3 com, byte list_n, ushort n_record, ushort nbyte, byte[] buffer, bool list_is_16bit)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                bool done = false;

                for (int t = 0; t < com.Retries; t++)
                {
                    if (list_is_16bit)
                    {
                        com.List16_ReadData_Request(Settings.SerialAddress, list_n, n_record, nbyte);
                        ret = com.List16_ReadData_WaitReply(Settings.SerialAddress, list_n, n_record, nbyte, buffer);
                    }
                    else
                    {
                        // The 8-bit datagram carries the record number in one byte, so only its
                        // low 8 bits are sent: record 0x0123 (291) goes out as 0x23 (35).
                        byte n_rec = (byte)(n_record & 0xff);
                        com.List8_ReadData_Request(Settings.SerialAddress, list_n, n_rec, nbyte);
                        ret = com.List8_ReadData_WaitReply(Settings.SerialAddress, list_n, n_rec, nbyte, buffer);
                    }
                    // Readback, busy, verify, address and over-index errors are the target's
                    // answers to this request and are returned without retrying.
                    if ((ret == ReplyResult.OK) || (ret == ReplyResult.ERROR_LIST_READBACK_NUMBER) ||
                        (ret == ReplyResult.ERROR_LIST_READ_BUSY) || 
                        (ret == ReplyResult.ERROR_LIST_READ_VERIFY) || (ret == ReplyResult.ERROR_LIST_READ_ADD) || (ret == ReplyResult.ERROR_LIST_READ_OVER_INDEX))
                    {
                        done = true;
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                    if (done) break;
                }

                return ret;
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"ListReadData exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        // simple utilities to BTL

        public Norlania.Com.ReplyResult BTL_ChangeBauds(ComV3 com, ComV3.BAUDRATE_CODE bauds)
        {
            // Unlike the parameter and list wrappers, the bootloader wrappers accept only OK. Any
            // other reply is handled like a lost one and the request is repeated.
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.BTL_ChangeBauds_Req(Settings.SerialAddress, bauds);
                    ret = com.BTL_ChangeBauds_WaitReply(Settings.SerialAddress);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"BTL_ChangeBauds exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult BTL_StartDownload(ComV3 com, ushort buffer_16bit_len, uint total_16bit_len, uint erase_timeout_ms)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.BTL_StartDownload_Req(Settings.SerialAddress, buffer_16bit_len, total_16bit_len);
                    // erase_timeout_ms goes only to the wait, not into the request, so it only
                    // lengthens how long this side waits for the reply.
                    ret = com.BTL_StartDownload_WaitReply(Settings.SerialAddress, erase_timeout_ms);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"BTL_StartDownload exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        /// <summary>
        /// n_trasf is zeroed first and then overwritten by each wait call, so it reflects the last
        /// attempt.
        /// </summary>
        public Norlania.Com.ReplyResult BTL_SendDownload(ComV3 com, uint flash_addr_ua, byte[] flash_data, uint flash_data_byte_offs, ushort data_byte_len, out ushort n_trasf)
        {
            ReplyResult ret = ReplyResult.OK;
            n_trasf = 0;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.BTL_SendData_Req(Settings.SerialAddress, flash_addr_ua, flash_data, flash_data_byte_offs, data_byte_len);
                    ret = com.BTL_SendData_WaitReply(Settings.SerialAddress, out n_trasf);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }

                return ret;
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"BTL_SendDownload exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult BTL_ComputeCrc(ComV3 com, ushort crc_time, out uint crc)
        {
            ReplyResult ret = ReplyResult.OK;
            crc = 0;
            
            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    com.BTL_ComputeCrc_Req(Settings.SerialAddress);
                    // crc_time is passed only to the wait, extending how long the reply is
                    // awaited. crc is zero until a wait call fills it and keeps the value from the
                    // last attempt.
                    ret = com.BTL_ComputeCrc_WaitReply(Settings.SerialAddress, crc_time, out crc);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"BTL_ComputeCrc exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }

        public Norlania.Com.ReplyResult BTL_EndCmd(ComV3 com, ushort end_time, byte fin_type)
        {
            ReplyResult ret = ReplyResult.OK;

            ComLock.Wait();
            try
            {
                for (int t = 0; t < com.Retries; t++)
                {
                    // fin_type travels in the request, while end_time only extends the wait for
                    // the reply.
                    com.BTL_EndCmd_Req(Settings.SerialAddress, fin_type);
                    ret = com.BTL_EndCmd_WaitReply(Settings.SerialAddress, end_time);
                    if (ret == ReplyResult.OK)
                    {
                        _pollOkCounter++;
                        break;
                    }
                    else
                    {
                        _pollKoCounter++;
                    }
                }
            }
            catch (Exception ex)
            {
                _pollKoCounter++;
                LOG.Warning($"BTL_EndCmd exception", ex);
                ret = ReplyResult.ERROR_COM_PORT;
            }
            finally
            {
                ComLock.Release();
            }

            return ret;
        }
    }
}
