using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices; 
namespace FL7Library
{
    /// <summary>
    /// Managed wrapper around the native flashing library: it holds one set of program options,
    /// collects register patch commands and turns native progress and error results into events.
    /// </summary>
    public class FL7Class
    {
    


        //
        //Define the event callback function
        //
        public delegate void ProgressCallBackFuncType(IntPtr MessagePtr);
        public delegate void ProgressEventHandler(ProgressEventMessageType Message);
        public delegate void ErrorEventHandler(ErrorCodeType Error);

        public event ProgressEventHandler EventCB;
        public event ErrorEventHandler ErrorEvent;



        public void OnProgresEvent(ProgressEventMessageType Message )
        {
            // With no subscriber the message is dropped quietly. The handler is read once, so an
            // unsubscribe on another thread cannot empty it between the check and the call.
            ProgressEventHandler handler = EventCB;
            if (null != handler) handler (Message);
        }

        //
        // callback for C++
        //
        public void Callback(IntPtr MessagePtr)
        {
            ProgressEventMessageType Message;
            // The native side passes a pointer to a union of message layouts, so the whole union
            // is copied out here and the receiver picks the member that matches the Event field.
            Message = (ProgressEventMessageType) Marshal.PtrToStructure(MessagePtr, typeof(ProgressEventMessageType));

           // Runs on whatever thread the native library calls back on, so handlers that touch
           // controls must marshal to the UI thread themselves.
           OnProgresEvent(Message );
        }

        
        

        //
        //Add property here to set value for FL
        //
        public TargetType Target
        {
            get { return programoptions.Target; }
            set { programoptions.Target = value;}
        }

        public uint  ComPort
        {
            get { return programoptions.Comport; }
            set { programoptions.Comport = value; }
        }
        public uint Baudrate
        {
            get { return programoptions.Baudrate; }
            set { programoptions.Baudrate = value; }
        }
        public uint LogOn
        {
            // Only bit 0 of MailLogOn is exposed, so the value read is always 0 or 1.
            get { return (programoptions.MailLogOn & 0x01); }
            // Clears bit 0 and copies in bit 0 of the value, leaving the other bits as they were;
            // setting 3 stores 1.
            set { programoptions.MailLogOn = (programoptions.MailLogOn & ~(uint) 0x01) | (value & 0x01); }
        }
        public EraseMethodType OnlyProgramInUseRegions
        {
            get { return programoptions.OnlyProgramInUseRegions; }
            set { programoptions.OnlyProgramInUseRegions = value; }
        }
        public TargetFreqType TargetFreq
        {
            get { return programoptions.TargetFreq; }
            set { programoptions.TargetFreq = value; }
        }
        public ResetModeType ResetMode
        {
            // Only the two low bits hold the reset mode, so any OptionalConfig value maps onto one
            // of the four ResetModeType members.
            get { return (ResetModeType) (programoptions.OptionalConfig & 0x03); }
            // Overwrites the whole OptionalConfig word, so any bit above the low two, such as
            // 0x04, is cleared whenever the reset mode is set.
            set { programoptions.OptionalConfig = (uint)value & 0x03 ; }
        }
        

        // -------- define the data structre for the FL  programm entry point -------
        //
        //Some delegate declare
        //
        public delegate void EraseChipProgressEventHandler();
        public delegate void EraseSectorProgressEventHandler();
        public delegate void BeginReadBackProgressEventHandler();
        public delegate void EndReadBackProgressEventHandler();
        public delegate void ReadBackProgressEventHandler();
        public delegate void BeginEraseProgressEventHandler();
        public delegate void EndEraseProgressEventHandler();

        public delegate void TargetNotBootModeProgressEventHandler();
        public delegate void TargetInBootModeProgressEventHandler();
        public delegate void BeginCalcCRC32ProgressEventHandler();
        public delegate void EndCalcCRC32ProgressEventHandler();
        public delegate void ThreadBeginEventHandler();
        public delegate void ThreadEndEventHandler();
        public delegate void CalcCRC32ProgressEventHandler();
        public delegate void CRC32ResultProgressEventHandler();
        public delegate void CRC32OkProgressEventHandler();
        public delegate void CRC32ErrorProgressEventHandler();
        public delegate void BeginDwlLoaderEventHandler();
        public delegate void DownLoadFlashLoadProgressEventHandler();
        public delegate void EndDownloadFlashLoaderProgressEventHandler();
        public delegate void BeginProgrammingProgressEventHandler();
        public delegate void ProgrammingProgressEventHandler();
        public delegate void EndProgrammingProgressEventHandler();
        public delegate void TextStringProgressEventHandler();
        public delegate void ErrorCodeProgressEventHandler();
        public delegate void TreadEndEventHandler();


             

        //
        //  define external dll interface
        //
        [DllImport("FL7.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorCodeType ProgramEntryPoint(IntPtr ProgramOptions);
        
        /// <summary>
        /// The capability struct is marshaled by reference as a pointer to a native struct.
        /// </summary>
        [DllImport("FL7.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern ErrorCodeType ReadFlashLoaderCapability(
            ref FlashLoaderCapabilityType cap
        );
 

    
        
        //
        //Define public enumerations
        //
        public enum TargetType : uint
        {
            SC14428_BMC,
            SC14428_EXT_FLASH_BMC,
            SC1443X_BMC,
            SC1443X_EXT_FLASH_BMC,
            SC14480_BMC,
            SC14450_EXT_FLASH_BMC,
            SC14441_EXT_QSPI_FLASH_BMC,
            SC14452_EXT_SPI_FLASH_BMC,
            SC14450_EXT_SPI_FLASH_BMC,
            SC14452_EXT_FLASH_BMC
        };

        //
        // Auto Detect etc.
        //
        public enum TargetFreqType : uint
        {
            FREQ_10_368MHZ,		// 0 : don't touch the PLL control regsiter, use whatever FL7 detect at the beginning
            FREQ_20_736MHZ,		// 1
            FREQ_24MHZ,			// 2
            /// <summary>
            /// Held as all ones in the unsigned field, apart from the three fixed frequencies.
            /// </summary>
            FREQ_AUTO_DETECT	= 0xffffffff
        };

        //
        // Need this enum to pass erasure method
        //
        public enum EraseMethodType : uint
        {
            CHIP_ERASE_METHOD,
            SECTOR_ERASE_METHOD,
            PATCH_ERASE_METHOD
        };

        
        public enum ResetModeType : uint
        {
            SW_RESET_MODE,
            POWER_OFF_RESET_MODE,
            JUMP2START_ADDR_MODE,
            DO_NOT_RESET_MODE
        };



        /// <summary>
        /// One register patch command; the layout is copied field by field into native memory, so
        /// the field order and types must match the native record.
        /// </summary>
        public struct PatchCodeCmdType
        {
             ///patch code primitive
            public PatchCodePrimType Prim;

            ///read/write address
            public uint Address;

            ///16-bit data for write/ dummy for read
            public uint Data;
        };
        
        public enum PatchCodePrimType : uint
        {
            WRITE16_REG_PC_CMD,
	        READ16_REG_PC_CMD,
	        WRITE32_REG_PC_CMD,
	        READ32_REG_PC_CMD,
	        UNKNOWN_PC_CMD
        };
        

        /// <summary>
        /// Field order, types and packing must match the native options struct exactly, because the
        /// whole struct is copied into native memory as one block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
        public struct ProgramOptionsType
        {

            ///session id
	        public uint SessionId;
            /// COM port
	        public uint Comport;
	        ///The communication baud rate between the FL7 and the target
            public uint Baudrate;
	        /// The filename of the Intel-Hex image file
            public string IntelHexFileName;
	        /// start address of the Image to be downloaded (binary start address)
            public uint HexFileStartAddress;
            /// size of the Image to be downloaded (binary size)
            public uint HexFileSize;
            /// Start addreess of "Yellow" area or MMI start address [hardcoded by customer]
            public uint HardCodedStartAddress;
            //If the "Yellow" area or MMI HW start address != 0 then FL 7 will use this address as the start address to download the image
            public uint StartAddressIsHardCoded;
	        ///Erase chip, erase sector or special patch erase
	        public EraseMethodType OnlyProgramInUseRegions;
            /// do not update the Fuse Bus and Code Partition Bus registers
	        public uint DontChangeInfoBlocks;
	        /// File name of the read back image file 
            public string ReadBackBinFileName;
	        /// read back start address
            public uint ReadBackStartAddress;
	        /// read back size
            public uint ReadBackSize;
	        ///Type of the target
	        public TargetType Target;
	        ///Freq of the target
	        public TargetFreqType TargetFreq;
            ///progress callback function pointer. a function within the caller and  this function's argument is ProgressEventMessageType
            [MarshalAs(UnmanagedType.FunctionPtr)]
	        public ProgressCallBackFuncType ProgressCallBackFunc; //ProgressCallBackFunc as a function pointer
	        /// File name of the log file generated  
            public string LogFileName;
	        /// set to 1 to log messages into a file
	        public uint MailLogOn;
	        /// set to 1 to log messages onto thescreen
	        public uint ScreenLogOn;
	        /// set to 1 to log raw daata byte flow in the log file 
	        public uint DebugRawDataLogOn;
	        /// [ 0x0  ] -  software reset
            /// [ 0x1  ] -  turn off reset  : target resets after keeping low for 100ms (there should be reset generation circuitry to generate reset low)
            /// [ 0x2  ] -  jump to start address  : jump to the address downloaded into the RAM
            /// [ 0x3  ] -  don't reset after programming
            /// [ 0x04 ] - don't change GPIO settings in the info-block.
            public uint OptionalConfig;

            /// set to 1 if the BMC is a RAM part that use OTP  as flash memory
            public uint FlashMemoryIsRAM;


            /// size of the PATCH_CODE_RECORD array
            public uint NumberOfPatchCodeRecord;
            /// <summary>
            /// Points to NumberOfPatchCodeRecord records laid out back to back in native memory; it
            /// is only valid while FL7Program is running.
            /// </summary>
            public IntPtr PatchCodeRecord;
     
        };


        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi )]
        public struct FlashLoaderCapabilityType
        {
	
	        public uint CapabilityVersion;
	        public uint Version;
	        public uint Revision;
	        public uint ProjectId;

	        public uint BuildYear;
	        public uint BuildMonth;
	        public uint BuildDay;
	        public uint BuildHour;
	        public uint BuildMin;
	        public uint BuildSec;

	        public string NameStr;
        };
        


        
        //
        // define the progress Event message 
        //
        public enum ProgressEventType : uint
        {
	        DUMMY_PROGRSS_EVENT				=0,
	        BEGIN_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT,
	        DOWNLOAD_FLASHLOADER_PROGRSS_EVENT,
	        END_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT,
	        BEGIN_PROGRAMMING_PROGRSS_EVENT,
	        PROGRAMMING_PROGRSS_EVENT,
	        END_PROGRAMMING_PROGRSS_EVENT,
	        BEGIN_READ_BACK_PROGRSS_EVENT,
	        READ_BACK_PROGRSS_EVENT,
	        END_READ_BACK_PROGRSS_EVENT,
	        BEGIN_ERASE_PROGRESS_EVENT,
	        ERASE_CHIP_PROGRESS_EVENT,
	        ERASE_SECTOR_PROGRESS_EVENT,
	        END_ERASE_PROGRESS_EVENT,
	        BEGIN_CALC_CRC32_PROGRESS_EVENT,
	        CALC_CRC32_PROGRESS_EVENT,
	        CRC32_RESULT_PROGRESS_EVENT,
	        CRC32_OK_PROGRESS_EVENT,
	        CRC32_ERROR_PROGRESS_EVENT,
	        END_CALC_CRC32_PROGRESS_EVENT,
	        TEXT_STRING_PROGRESS_EVENT,
	        ERROR_CODE_PROGRESS_EVENT,
	        THREAD_BEGIN_EVENT,
	        THREAD_END_EVENT,
	        TARGET_NOT_BOOT_MODE_PROGRESS_EVENT,
	        TARGET_IN_BOOT_MODE_PROGRESS_EVENT,
	        /// <summary>
	        /// Count of events, not an event; new events go above it.
	        /// </summary>
	        NUMBER_OF_PROGRSS_EVENT //must be the last one
        }
        
        /// <summary>
        /// signal event in the progress bar 
        /// </summary>
        /// 
        public struct ProgressEventIndType
        {
	        public uint SessionId;
	        public ProgressEventType Event;
        }

        public struct ProgressIndType
        {
	        public uint SessionId ;
	        //Progress event 
	        public ProgressEventType Event ;
	        //start address
	        public uint Start ;
	        //Size 
	        public uint Size; 
	        //Current address
	        public uint CurrentAddr ;
	        //percent of the size
	        public uint Percent; 
        }

        /// <summary>
        /// The indication for text 
        /// </summary>
        public struct ProgressTextType
        {
	        public uint SessionId ;
	        //Progress event 
	        public ProgressEventType Event;
	        /// <summary>
	        /// Holds the text pointer the native side sends, whole on 64-bit hosts too; it is not
	        /// turned into a managed string here.
	        /// </summary>
	        public IntPtr str; //string
        };
        
        
        
        public enum ErrorCodeType : uint
        {
	        _NO_ERROR									= 0x00,
	        NO_CONFIRM_RECEIVED_ERROR,										/* no sync. confirm received from the target boot kernel*/
	        NACK_CONFIRM_RECEIVED_ERROR,									/* NACK received from the target boot kernel (bootcommand not supported proberbly*/
	        OPEN_SIO_LAYER_ERROR,											/* can't open sio (file not found, port in use                */
	        WRITE_DATA2SIO_LAYER_ERROR,										/* can't write sio (port close?)                                   */
	        CHANGE_TRANSFER_SETTING_ERROR,									/* can't change transfer setting                                   */
	        SIO_PORT_NOT_OPEN_ERROR,										/* port already closed */
	        SIO_PORT_ALLREADY_OPEN_ERROR,									/* Port already open abort    */
	        LOG_FILE_ACCESS_ERROR,											/* can't open the log file (read_only?)    */
	        UNSUPPORTED_BMC_TYPE_ERROR,										/* the selected Target type is not supported in this version of SW.  */
	        DOWNLOAD_FLASHLOADER_00_ERROR,		/* sending of the serial Downloader failed but no error code returned from send BREAK: error_code = sio_sendBreak ();	                                (SIO_NO_ERROR                     0x00) */
	        DOWNLOAD_FLASHLOADER_01_ERROR,	/* byte 0-3: the target don't get ready for the loaderse; error_code = sio_wack (0x595b0034, SIO_TIMEOUT_FOR_PROCESSING_TARGET_COMMAND); (SIO_TIMEOUT_FOR_PROCESSING_TARGET_COMMAND 0x05) */
	        DOWNLOAD_FLASHLOADER_02_ERROR,	//* SEND serial downloader to target failed*/
	        DOWNLOAD_FLASHLOADER_03_ERROR,	/* the received ACK/NACK symbol form the target is not [0xcc|0xc3] */
	        DOWNLOAD_FLASHLOADER_04_ERROR,	/* byte 58-5b due to timing issues the ACK/NACK symbol from the target was not received, the transfer baudrate is  to high */

	        NO_BOOT_MODE_DETECTED_ERROR,									/* Power on or SW reset without boot mode ( requested from FL7) did not start the boot code, bond out config err*/
	
	        IH_CREATE_FILE_ERROR,											/* Can't create a temporary file                                               */
	        IH_OPEN_INPUT_FILE_ERROR,										/* Can't open Intel-Hex input file    (wrong filename, no filename             */  
	        IH_RECORD_CHECKSUM_ERROR,										/* Checksum error                                                           */
	        IH_BUFFER_SIZE_ERROR,											/* This condition only occures when there is a runtime error in this Lib  */
	        IH_UNSUPPORTED_RECORD_TYPE_ERROR,								/* Unsupported Record type in hex file (intel-support only type 00,01, and 05 */
	        IH_UNKNOWN_RECORD_TYPE_ERROR,									/* Unknow type in hex file                                                  */
	        IH_SYNTAX_ERROR,												/* at least one line in the hex-ifle contains invalid hex data(non hex data)  */
	        IH_TEMP_FILE_ERROR,												/* couldn?t read the files.  (Keep in mind, that this file has got a size >50 MB */
	        IH_BUFFER_OVERFLOW_ERROR,										/* if the blocks are to heavily fragmented , no more mmemory can be allocated for this block */
	        IH_MEMORY_ALLOCATION_ERRROR2_RHF,								/* we couldn't allocate the memory to analyze what parts of the hex file aree flash parts and which are RAM parts (FLASHLOADER) */
	        IH_MEMORY_ALLOCATION_ERRROR3_RHF,								/* we ran out of memory therefore we couldn't take over the decision what section should be downloaded to RAM */
	        IH_HEX_SYNTAX_ERROR1_RHF,										/* there is a line in the hex that doesn?t begin with the record mark (?:? ) */
	        IH_HEX_SYNTAX_ERROR2_RHF,										/* the hexfile contains a line with a number of data bytes that doesn't fit to the length of the line */
	
	        FLASH_QRY_AVAILABLE00_ERROR,									/* UNDEFINED ERROR CODE FOR FUTURE USE */
	        FLASH_QRY_AVAILABLE01_ERROR,									/* UNDEFINED ERROR CODE FOR FUTURE USE */
	        FLASH_QRY_AVAILABLE02_ERROR,									/* UNDEFINED ERROR CODE FOR FUTURE USE */
	        FLASH_QRY_AVAILABLE03_ERROR,									/* UNDEFINED ERROR CODE FOR FUTURE USE */
	        UNSUPPORTED_FLASH_ERROR,										/* unsupported flash type, define Cfi or AMD version of flash */
	        CRC32_IMAGE_ERROR,												/* CRC32 check failed */
	        WAIT_FOR_BIT_TIMEOUT_ERROR,										/* timeout while waiting for a toggle bit that must be toogling during a embedded flash algorithem*/
	        CREATE_BIN_FILE_ERROR,											/* can't create bin file */
	        UNKNOWN_EXTERNAL_FLASH_ERROR, 			                        /* External Flash is not know to FL	 */
	
	        CREATE_THREAD_ERROR,											/* when using the DLL: can't create a thread for processing  */
	        START_THREAD_ERROR,												/* when using the DLL: can't start the thread */
	        PROGRAM_OPTION_MUTEX_ERROR,										/* when using the DLL: can't sihthem access to the program options shared memory */
	        VAR_ALLOC_ERROR,												/* memory allocation failed*/
	
	        UNSUPPORTED_FREQ_ERROR,											/* Unsuported target frequeny for selected Target type*/
	        UNSUPPORTED_FREQ_TARGET_ERROR,									/* unsupported target frequency for selected order type */
	        UNSUPPORTED_RESET_CMD_ERROR,									/* unsupported reset command for selected order type */
	        ERR_VERIFY_PATCH_ERROR,											/* verify of a patch code failed */
	
	        /// <summary>
	        /// Count of error codes, not an error; new codes go above it.
	        /// </summary>
	        NO_OF_ERROR_CODES_ERROR
        };
        
        public struct ProgressErrorCodeIndType
        {
	        public uint SessionId ;
	        public ProgressEventType Event ;
	        public ErrorCodeType ErrorCode ;
        }; 
        
        
        public struct ProgressEventCrc32IndType
        {
	        public uint SessionId ;
	        public ProgressEventType Event ;
	        public uint TargetCrc ;
	        public uint FileCrc ;
        }; // the CRC32 calculation result 
        
        /// <summary>
        /// Every member starts at offset 0, so all views share the SessionId and Event fields at
        /// the front and differ only after them.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi)]
        public struct ProgressEventMessageType
        {
            [FieldOffset(0)]
            public  ProgressIndType ProgressInd;
            [FieldOffset(0)]
            public ProgressTextType ProgressText;
            [FieldOffset(0)]
            public ProgressEventIndType ProgressEventInd;
            [FieldOffset(0)]
            public ProgressErrorCodeIndType ProgressErrorCodeInd;
            [FieldOffset(0)]
            public ProgressEventCrc32IndType ProgressEventCrc32Ind;
        };

        

        
        //
        // Defin 
        //  The program option structure
        //
        //define the data for programoption and progress message for this class
        //
        private ProgramOptionsType programoptions;
        /// <summary>
        /// Patch commands are kept in the order they were added and are sent in that order; nothing
        /// here ever removes them, so they carry over into later FL7Program calls.
        /// </summary>
        private LinkedList<PatchCodeCmdType> linkedPatchCodeRecords = new LinkedList<PatchCodeCmdType>();
        

        public FL7Class(uint SessionID)
        {
            programoptions.SessionId = SessionID;
            programoptions.Comport = 1;
            programoptions.TargetFreq = TargetFreqType.FREQ_AUTO_DETECT;
            programoptions.Baudrate = 115200;
            programoptions.MailLogOn = 0;
            programoptions.ScreenLogOn = 0;
            programoptions.OnlyProgramInUseRegions = EraseMethodType.CHIP_ERASE_METHOD;
            programoptions.LogFileName = "FL7.log";
            programoptions.OptionalConfig = 0;
            programoptions.NumberOfPatchCodeRecord = 0;
            // The delegate is held in this instance's options field, which keeps it from being
            // collected while FL7Program runs and native code holds the function pointer made from it.
            programoptions.ProgressCallBackFunc = new ProgressCallBackFuncType ( Callback );
        }

      
      
        public void AutoNameLogFile()
        {
            DateTime now = DateTime.Now;
            // Month and day are not zero padded; hour and minute are joined with no separator, so
            // they are zero padded to keep 1:05 (0105) apart from 10:05 (1005).
            programoptions.LogFileName = string.Concat("FL7_", now.Year.ToString(), "_", now.Month, "_", now.Day, "_", now.Hour.ToString("00"), now.Minute.ToString("00"), "_", now.Second, ".log");
        }

        /// <summary>
        /// Only queues the command; it reaches the native library on the next FL7Program call.
        /// </summary>
        public void  AddPatchCode(PatchCodePrimType Prim, uint Address, uint Data )
        {
            PatchCodeCmdType tmpPatchCode;
            tmpPatchCode.Prim = Prim;
            tmpPatchCode.Address = Address;
            tmpPatchCode.Data = Data;
            linkedPatchCodeRecords.AddLast(tmpPatchCode);
        }

        public void FL7Program(string HexFile)
        {
            
            programoptions.IntelHexFileName = HexFile;
            
            programoptions.DebugRawDataLogOn = 0;  //no debug output


            ErrorCodeType retVal;
            IntPtr pointarray = IntPtr.Zero;

            //
            //copy patchcode into the structure
            //
            if (linkedPatchCodeRecords.Any())
            {

                // Set only when patches exist; with none, the count and pointer keep their earlier
                // values.
                programoptions.NumberOfPatchCodeRecord = (uint)linkedPatchCodeRecords.Count;
                PatchCodeCmdType[] tmparray = new PatchCodeCmdType[programoptions.NumberOfPatchCodeRecord];
                linkedPatchCodeRecords.CopyTo(tmparray, 0);

                // Size of the native block: one record size times the number of records, for
                // example 3 records of 12 bytes each give 36 bytes.
                int sz = Marshal.SizeOf(tmparray[0]) * tmparray.Length;
                pointarray = Marshal.AllocHGlobal(sz);

                IntPtr tmppoint = pointarray;

                for (int i = 0; i < tmparray.Length; ++i)
                {
                    // Each record is written into its slot, and the write steps forward by one
                    // record size each time.
                    Marshal.StructureToPtr(tmparray[i], tmppoint, true);
                    tmppoint = new IntPtr(tmppoint.ToInt64() + Marshal.SizeOf(tmparray[0]));
                }

                programoptions.PatchCodeRecord = pointarray;
            }
            //
            //copy structure to unmanaged IntPtr and call external dll enty point
            //
            IntPtr addr=Marshal.AllocHGlobal(Marshal.SizeOf(programoptions));
            // A snapshot is copied, so changes to programoptions made during the native call do
            // not reach the library.
            Marshal.StructureToPtr(programoptions, addr, false);
            // Blocks until the native entry point returns; progress arrives through Callback while
            // it runs.
            retVal = ProgramEntryPoint(addr);
            // Freed once the call returns, with the native copies of its strings, so the native
            // side must not keep this pointer.
            Marshal.DestroyStructure(addr, typeof(ProgramOptionsType));
            Marshal.FreeHGlobal(addr);

            // The patch buffer is freed too, leaving PatchCodeRecord holding a freed address until
            // the next call replaces it.
            if (pointarray != IntPtr.Zero){ Marshal.FreeHGlobal(pointarray); }
            //
            //Invoke the event notification
            //
            if (retVal > ErrorCodeType._NO_ERROR)
            {
                if (null != ErrorEvent) ErrorEvent(retVal);
            }
        }
	
        
    }
}
