/*
 * Maps numeric COM and audio failure codes to fixed English message texts. A single static lookup,
 * GetMessage, takes the code as an unsigned 32-bit value and returns one text for each listed
 * code, or a generic text for any other value. It holds no state between calls, so calls may come
 * in any order.
 */
namespace CoreAudioApi
{
    /// <summary>
    /// Static and internal, so it has no instances and only code in the same assembly can call it;
    /// every lookup goes through its one method.
    /// </summary>
    internal static class CoreAudioErrorCodes
    {
        /// <summary>
        /// Takes the code as uint, not int, so an HRESULT held in a signed int must be cast to uint
        /// first (unchecked, which is the default context). For example, -2147467259 cast this way
        /// becomes 0x80004005 and matches the E_FAIL case. A negative int does not convert to uint
        /// implicitly, so passing it without a cast does not compile.
        /// </summary>
        internal static string GetMessage(uint ErrorCode)
        {
            // This empty starting value is never returned, because every branch of the switch,
            // including default, assigns a message before the shared return.
            string error = "";
            // Matching is by exact value, so a code that differs in any bit gets the default text.
            // Every listed code has its high bit set, so 0 and every value below 0x80000000 return
            // "Undefined Error". Case order has no effect on the result. The compiler rejects a
            // value listed twice, so each code maps to exactly one text.
            switch (ErrorCode)
            {
                case 0x80004001: // #define E_NOTIMPL _HRESULT_TYPEDEF_(0x80004001L) 
                    error = "The specified feature is not implemented.";
                    break;
                case 0x80004002: // #define E_NOINTERFACE _HRESULT_TYPEDEF_(0x80004002L)  
                    error = "The requested COM interface is not available.";
                    break;
                case 0x80004003: // #define E_POINTER _HRESULT_TYPEDEF_(0x80004003L)
                    error = "An invalid pointer was used.";
                    break;
                case 0x80004004: // #define E_ABORT _HRESULT_TYPEDEF_(0x80004004L)
                    error = "An operation aborted.";
                    break;
                case 0x80004005: // #define E_FAIL _HRESULT_TYPEDEF_(0x80004005L)
                    error = "A general failure occurred.";
                    break;
                case 0x80040154: // #define REGDB_E_CLASSNOTREG _HRESULT_TYPEDEF_(0x80040154L)
                    error = "A required COM object isn't registered.";
                    break;
                case 0x800401F0: // #define CO_E_NOTINITIALIZED _HRESULT_TYPEDEF_(0x800401F0L)
                    error = "CoInitialize has not been called.";
                    break;
                // The 0x8007 codes from here to 0x800706BE are not in numeric order (0x8007001F
                // comes after 0x80070057, and 0x8007012B comes after 0x800706BE). Matching does
                // not depend on order, so new codes can go anywhere in the group.
                case 0x80070001: // #define HRESULT_FROM_WIN32(ERROR_INVALID_FUNCTION) 
                    error = "An invalid function was called.";
                    break;
                case 0x80070002: // #define HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND)
                    error = "The system could not find the file specified.";
                    break;
                case 0x80070003: // #define HRESULT_FROM_WIN32(ERROR_PATH_NOT_FOUND)
                    error = "The system could not find the path specified.";
                    break;
                case 0x80070005: // #define HRESULT_FROM_WIN32(ERROR_ACCESS_DENIED)
                    error = "Access to a resource was denied.";
                    break;
                case 0x80070006: // #define HRESULT_FROM_WIN32(ERROR_INVALID_HANDLE)
                    error = "An invalid object handle was used.";
                    break;
                case 0x8007000E: // #define HRESULT_FROM_WIN32(ERROR_OUTOFMEMORY)
                    error = "No memory was available for allocation.";
                    break;
                case 0x80070057: // #define HRESULT_FROM_WIN32(ERROR_INVALID_PARAMETER) 
                    error = "An invalid argument was encountered.";
                    break;
                case 0x8007001F: // #define HRESULT_FROM_WIN32(ERROR_GEN_FAILURE)
                    error = "A device attached to the system is not functioning.";
                    break;
                case 0x8007007E: // #define HRESULT_FROM_WIN32(ERROR_MOD_NOT_FOUND)
                    error = "A required DLL or EXE could not be found.";
                    break;
                case 0x800700A4: // #define HRESULT_FROM_WIN32(ERROR_MAX_THRDS_REACHED)
                    error = "The system maximum number of threads has been reached.";
                    break;
                case 0x800700B7: // #define HRESULT_FROM_WIN32(ERROR_ALREADY_EXISTS)
                    error = "A file could not be created because it already exists.";
                    break;
                case 0x800705AA: // #define HRESULT_FROM_WIN32(ERROR_NO_SYSTEM_RESOURCES) 
                    error = "A required system resource has been exhausted.";
                    break;
                case 0x800706B5: // #define HRESULT_FROM_WIN32(RPC_S_UNKNOWN_IF)
                    error = "The interface is unknown.";
                    break;
                case 0x800706BE: // #define HRESULT_FROM_WIN32(RPC_S_CALL_FAILED) 
                    error = "A remote procedure call failed.";
                    break;
                case 0x8007012B: // #define HRESULT_FROM_WIN32(ERROR_PARTIAL_COPY)
                    error = "Only part of a ReadProcessMemory or WriteProcessMemory request was completed.";
                    break;
                // The 0x887C cases have no definition comments, so their message texts are the
                // only description given here. The range has gaps: 0x887C0011, 0x887C0012,
                // 0x887C0019, 0x887C0021, 0x887C0026, 0x887C002C, 0x887C002D, 0x887C0038 and
                // 0x887C003E are unlisted and return the default text.
                case 0x887C0010:
                    error = "The object has already been initialized.";
                    break;
                case 0x887C0013:
                    error = "Object/structure is not initialized.";
                    break;
                case 0x887C0014:
                    error = "Misaligned buffer usage.";
                    break;
                case 0x887C0015:
                    error = "Failed to allocate a real-time thread.";
                    break;
                case 0x887C0016:
                    error = "Already in a running state.";
                    break;
                case 0x887C0017:
                    error = "Not in a running state.";
                    break;
                case 0x887C0018:
                    error = "APO is not ready to process.";
                    break;
                case 0x887C001A:
                    error = "Item not found in list.";
                    break;
                case 0x887C001B:
                    error = "Maximum number of input or output connections already set on this APO.";
                    break;
                case 0x887C001C:
                    error = "Minimum number of input or output connections are set on this APO.";
                    break;
                case 0x887C001D:
                    error = "Object is busy performing some operation.";
                    break;
                case 0x887C001E:
                    error = "Invalid connection format for this operation.";
                    break;
                case 0x887C001F:
                    error = "Inplace not allowed on this APO.";
                    break;
                case 0x887C0020:
                    error = "Invalid mix flags.";
                    break;
                case 0x887C0022:
                    error = "Invalid timestamp (time has already gone by).";
                    break;
                case 0x887C0023:
                    error = "Invalid data pointer (the pointer has not been locked).";
                    break;
                case 0x887C0024:
                    error = "Data pointer not released (GetDataPointer was called twice).";
                    break;
                case 0x887C0025:
                    error = "Data pointer not acquired (Release was called without get).";
                    break;
                case 0x887C0027:
                    error = "Connection is attached to an apo and cannot be released.";
                    break;
                case 0x887C0028:
                    error = "Connection already attached to an endpoint.";
                    break;
                // 0x887C0029 and the next case, 0x887C002A, return identical text. A caller that
                // compares only the returned string cannot tell them apart and should compare the
                // numeric code instead.
                case 0x887C0029:
                    error = "The pipe contains APOs that cannot be connected.";
                    break;
                case 0x887C002A:
                    error = "The pipe contains APOs that cannot be connected.";
                    break;
                case 0x887C002B:
                    error = "The audiodevicegraph does not have any pipe instances.";
                    break;
                case 0x887C002E:
                    error = "The audiodevicegraph is already connected.";
                    break;
                case 0x887C002F:
                    error = "There is already a transaction in progress.";
                    break;
                case 0x887C0030:
                    error = "No format converters were found.";
                    break;
                case 0x887C0031:
                    error = "The transaction must be cancelled (because it was already attempted but failed to cancel).";
                    break;
                case 0x887C0032:
                    error = "The transaction must be committed (because it was already attempted but failed to commit).";
                    break;
                case 0x887C0033:
                    error = "Time out occurred.";
                    break;
                case 0x887C0034:
                    error = "A pin supporting the format cannot be found.";
                    break;
                case 0x887C0035:
                    error = "Endpoint state is invalid for the required operation.";
                    break;
                case 0x887C0036:
                    error = "Endpoint creation failed.";
                    break;
                case 0x887C0037:
                    error = "An APO is not usable for ADG. See AUDIO_PIPE_DESCRIPTOR for details.";
                    break;
                case 0x887C0039:
                    error = "ADG does not support SRC within a pipe.";
                    break;
                case 0x887C003A:
                    error = "APO is not registered.";
                    break;
                case 0x887C003B:
                    error = "An unexpected error occurred when reading APO properties.";
                    break;
                case 0x887C003C:
                    error = "An unexpected error occurred in audio device graph.";
                    break;
                case 0x887C003D:
                    error = "Invalid dither state.";
                    break;
                case 0x887C003F:
                    error = "The time-stamp is invalid.";
                    break;
                case 0x887C0040:
                    error = "The endpoint failed IO with the driver.";
                    break;
                case 0x887C0041:
                    error = "The crossprocess synchronization mutex was abandoned.";
                    break;
                case 0x887C0042:
                    error = "Frame rates differ from initialization rates.";
                    break;
                case 0x887C0043:
                    error = "The device is already in use.";
                    break;
                case 0x887C0044:
                    error = "No supported function available in Audio PerfLib.";
                    break;
                case 0x887C0045:
                    error = "The crossprocess shared buffer is corrupted.";
                    break;
                case 0x887C0046:
                    error = "Invalid ADG global graph processing period.";
                    break;
                case 0x887C0047:
                    error = "The crossprocess capture queue is full.";
                    break;
                case 0x887C0048:
                    error = "Invalid APO parameter.";
                    break;
                case 0x887C0049:
                    error = "AudioProcessor heap is not created.";
                    break;
                case 0x887C004A:
                    error = "AudioProcessor heap is already created.";
                    break;
                case 0x887C004B:
                    error = "Fehler.";
                    break;
                // 0x887C00AA stands far past the run that ends at 0x887C004B. Every value between
                // those two gets the default text.
                case 0x887C00AA:
                    error = "PinInstantiate returned ERROR_NO_SYSTEM_RESOURCES.";
                    break;
                // The AUDCLNT_ERR cases run without gaps from 0x88890001 to 0x88890019 and then
                // jump to 0x88890020. Values 0x8889001A through 0x8889001F therefore get the
                // default text.
                case 0x88890001: // #define AUDCLNT_ERR(n) MAKE_HRESULT(SEVERITY_ERROR, FACILITY_AUDCLNT, n)  AUDCLNT_ERR(0x001)
                    error = "The audio stream has not been successfully initialized.";
                    break;
                case 0x88890002: // AUDCLNT_ERR(0x002)
                    error = "The AudioClient object is already initialized.";
                    break;
                case 0x88890003: // AUDCLNT_ERR(0x003)
                    error = "The caller tried to access an AudioCaptureClient interface on a rendering endpoint, or an AudioRenderClient interface on a capture endpoint.The LoopBack flag is set but the endpoint device is a capture device, not a rendering device.";
                    break;
                case 0x88890004: // AUDCLNT_ERR(0x004)
                    error = "The audio endpoint device has been unplugged, or the audio hardware or associated hardware resources have been reconfigured, disabled, removed, or otherwise made unavailable for use.";
                    break;
                case 0x88890005: // AUDCLNT_ERR(0x005)
                    error = "The audio stream was not stopped at the time the call was made.";
                    break;
                case 0x88890006: // AUDCLNT_ERR(0x006)
                    // The text states a rule: requested frames may not exceed buffer size minus
                    // padding. For example, a 480-frame buffer with 160 frames of padding allows
                    // at most 320 frames.
                    error = "The NumFramesRequested value exceeds the available buffer space (buffer size minus padding size).";
                    break;
                case 0x88890007: // AUDCLNT_ERR(0x007)
                    error = "A previous AudioCaptureClient.GetBuffer call is still in effect.";
                    break;
                case 0x88890008: // AUDCLNT_ERR(0x008)
                    error = "The audio engine (shared mode) or audio endpoint device (exclusive mode) does not support the specified format.";
                    break;
                case 0x88890009: // AUDCLNT_ERR(0x009)
                    error = "The NumFramesRead parameter is set to a value other than the data packet size or 0.";
                    break;
                case 0x8889000A: // AUDCLNT_ERR(0x00a)
                    error = "The endpoint device is already in use. Either the device is being used in exclusive mode, or the device is being used in shared mode and the caller asked to use the device in exclusive mode.";
                    break;
                case 0x8889000B: // AUDCLNT_ERR(0x00b)
                    error = "The client is currently writing to or reading from the buffer.";
                    break;
                case  0x8889000C: // AUDCLNT_ERR(0x00c)
                    error = "Audioclient thread not registered.";
                    break;
                // This code returns the same "Undefined Error" text as the default branch. The
                // string alone therefore does not show whether 0x8889000D was recognised or the
                // code was unlisted.
                case 0x8889000D: // AUDCLNT_ERR(0x00d)
                    error = "Undefined Error";
                    break;
                case 0x8889000E: // AUDCLNT_ERR(0x00e)
                    error = "The caller is requesting exclusive-mode use of the endpoint device, but the user has disabled exclusive-mode use of the device.";
                    break;
                case 0x8889000F: // AUDCLNT_ERR(0x00f)
                    error = "The method failed to create the audio endpoint for the render or the capture device. This can occur if the audio endpoint device has been unplugged, or the audio hardware or associated hardware resources have been reconfigured, disabled, removed, or otherwise made unavailable for use.";
                    break;
                case 0x88890010: // AUDCLNT_ERR(0x010)
                    error = "The Windows audio service is not running.";
                    break;
                case 0x88890011: // AUDCLNT_ERR(0x011)
                    error = "The audio stream was not initialized for event-driven buffering.";
                    break;
                case 0x88890012: // AUDCLNT_ERR(0x012)
                    error = "Audioclient exclusive mode only.";
                    break;
                case 0x88890013: // AUDCLNT_ERR(0x013)
                    error = "The EventCallback flag is set but parameters bufferDuration and periodicity are not equal.";
                    break;
                case 0x88890014: // AUDCLNT_ERR(0x014)
                    error = "The audio stream is configured to use event-driven buffering, but the caller has not called AudioClient.SetEvent to set the event handle on the stream.";
                    break;
                case 0x88890015: // AUDCLNT_ERR(0x015)
                    error = "Audioclient incorrect buffer size.";
                    break;
                case 0x88890016: // AUDCLNT_ERR(0x016)
                    // This single string covers two separate conditions, the buffer-duration
                    // limits and the packet-size mismatch. The caller receives both sentences
                    // whichever one applies.
                    error = "Indicates that the buffer duration value requested by an exclusive-mode client is out of range. The requested duration value for pull mode must not be greater than 500 milliseconds; for push mode the duration value must not be greater than 2 seconds. The stream is exclusive mode and uses event-driven buffering, but the client attempted to get a packet that was not the size of the buffer.";
                    break;
                case 0x88890017: // AUDCLNT_ERR(0x017)
                    // The percentages in this text are fixed wording. Nothing in this method reads
                    // or computes a CPU throttle value.
                    error = "Indicates that the process-pass duration exceeded the maximum CPU usage. The audio engine keeps track of CPU usage by maintaining the number of times the process-pass duration exceeds the maximum CPU usage. The maximum CPU usage is calculated as a percent of the engine’s periodicity. The percentage value is the system’s CPU throttle value (within the range of 10% and 90%). If this value is not found, then the default value of 40% is used to calculate the maximum CPU usage.";
                    break;
                case 0x88890018: // #define AUDCLNT_E_BUFFER_ERROR AUDCLNT_ERR(0x018) 
                    error = "Audioclient buffer error.";
                    break;
                case 0x88890019: // #define AUDCLNT_E_BUFFER_SIZE_NOT_ALIGNED AUDCLNT_ERR(0x019)
                    error = "Audioclient buffersize not aligned.";
                    break;
                case 0x88890020: // #define AUDCLNT_E_INVALID_DEVICE_PERIOD AUDCLNT_ERR(0x020)
                    error = "Audioclient invalid device period.";
                    break;
                // These two codes sit after the audio range but are matched like all the others.
                // Their texts are close to those of 0x8007000E and 0x80004003, yet they are
                // distinct values, so keep the numbers apart when editing.
                case 0x80000002:
                    error = "Ran out of memory.";
                    break;
                case 0x80000005:
                    error = "Invalid pointer.";
                    break;
                // Any unlisted code lands here. For example, 0x88890021 and 0x00000000 both return
                // "Undefined Error".
                default:
                    error = "Undefined Error";
                    break;
            }
            // The result is always one of the string literals above, so it is never null or empty.
            return error;
        }
    }
}
