/*
 * Stand-in for FL7.dll, the native flashing library that drives the target board over a serial
 * port; that library cannot be had here. This one exports the two entry points that FL7Class
 * declares, reads their structs in the layouts that FL7Class gives, and programs a simulated
 * board: flash memory and registers held in this library. No serial port is opened.
 * Built with gcc into libFL7.so, which Mono finds for DllImport("FL7.dll").
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <ctype.h>

/* FL7Class.ProgressEventType, in its order */
enum
{
    DUMMY_PROGRSS_EVENT, BEGIN_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT, DOWNLOAD_FLASHLOADER_PROGRSS_EVENT,
    END_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT, BEGIN_PROGRAMMING_PROGRSS_EVENT, PROGRAMMING_PROGRSS_EVENT,
    END_PROGRAMMING_PROGRSS_EVENT, BEGIN_READ_BACK_PROGRSS_EVENT, READ_BACK_PROGRSS_EVENT,
    END_READ_BACK_PROGRSS_EVENT, BEGIN_ERASE_PROGRESS_EVENT, ERASE_CHIP_PROGRESS_EVENT,
    ERASE_SECTOR_PROGRESS_EVENT, END_ERASE_PROGRESS_EVENT, BEGIN_CALC_CRC32_PROGRESS_EVENT,
    CALC_CRC32_PROGRESS_EVENT, CRC32_RESULT_PROGRESS_EVENT, CRC32_OK_PROGRESS_EVENT,
    CRC32_ERROR_PROGRESS_EVENT, END_CALC_CRC32_PROGRESS_EVENT, TEXT_STRING_PROGRESS_EVENT,
    ERROR_CODE_PROGRESS_EVENT, THREAD_BEGIN_EVENT, THREAD_END_EVENT,
    TARGET_NOT_BOOT_MODE_PROGRESS_EVENT, TARGET_IN_BOOT_MODE_PROGRESS_EVENT
};

/* the members of FL7Class.ErrorCodeType that this library returns, with their values there */
enum
{
    _NO_ERROR = 0x00,
    LOG_FILE_ACCESS_ERROR = 8,
    UNSUPPORTED_BMC_TYPE_ERROR = 9,
    IH_OPEN_INPUT_FILE_ERROR = 17,
    IH_RECORD_CHECKSUM_ERROR = 18,
    IH_UNSUPPORTED_RECORD_TYPE_ERROR = 20,
    IH_UNKNOWN_RECORD_TYPE_ERROR = 21,
    IH_SYNTAX_ERROR = 22,
    IH_HEX_SYNTAX_ERROR1_RHF = 27,
    IH_HEX_SYNTAX_ERROR2_RHF = 28,
    CRC32_IMAGE_ERROR = 34
};

/* FL7Class.EraseMethodType and PatchCodePrimType */
enum { CHIP_ERASE_METHOD, SECTOR_ERASE_METHOD, PATCH_ERASE_METHOD };
enum { WRITE16_REG_PC_CMD, READ16_REG_PC_CMD, WRITE32_REG_PC_CMD, READ32_REG_PC_CMD };

#define NUMBER_OF_TARGET_TYPES 10   /* members of FL7Class.TargetType */
#define MEMORY_SIZE 0x10100         /* 16-bit record addresses, plus one record past the last */
#define SECTOR_SIZE 0x1000
#define BLOCK_SIZE 0x100
#define NUMBER_OF_REGISTERS 256

typedef struct
{
    uint32_t Prim;
    uint32_t Address;
    uint32_t Data;
} PatchCodeCmdType;

typedef struct
{
    uint32_t SessionId;
    uint32_t Event;
    uint32_t Start;
    uint32_t Size;
    uint32_t CurrentAddr;
    uint32_t Percent;
} ProgressIndType;

typedef struct
{
    uint32_t SessionId;
    uint32_t Event;
    uint32_t ErrorCode;
} ProgressErrorCodeIndType;

typedef struct
{
    uint32_t SessionId;
    uint32_t Event;
    uint32_t TargetCrc;
    uint32_t FileCrc;
} ProgressEventCrc32IndType;

typedef union
{
    ProgressIndType ProgressInd;
    ProgressErrorCodeIndType ProgressErrorCodeInd;
    ProgressEventCrc32IndType ProgressEventCrc32Ind;
} ProgressEventMessageType;

typedef void (*ProgressCallBackFuncType)(ProgressEventMessageType *Message);

typedef struct
{
    uint32_t SessionId;
    uint32_t Comport;
    uint32_t Baudrate;
    const char *IntelHexFileName;
    uint32_t HexFileStartAddress;
    uint32_t HexFileSize;
    uint32_t HardCodedStartAddress;
    uint32_t StartAddressIsHardCoded;
    uint32_t OnlyProgramInUseRegions;
    uint32_t DontChangeInfoBlocks;
    const char *ReadBackBinFileName;
    uint32_t ReadBackStartAddress;
    uint32_t ReadBackSize;
    uint32_t Target;
    uint32_t TargetFreq;
    ProgressCallBackFuncType ProgressCallBackFunc;
    const char *LogFileName;
    uint32_t MailLogOn;
    uint32_t ScreenLogOn;
    uint32_t DebugRawDataLogOn;
    uint32_t OptionalConfig;
    uint32_t FlashMemoryIsRAM;
    uint32_t NumberOfPatchCodeRecord;
    const PatchCodeCmdType *PatchCodeRecord;
} ProgramOptionsType;

/* the simulated board: its flash starts erased, and keeps what was programmed between calls */
static uint8_t flash[MEMORY_SIZE];
static int flash_ready;
static struct { uint32_t Address, Value; } registers[NUMBER_OF_REGISTERS];
static unsigned number_of_registers;

static uint8_t image[MEMORY_SIZE];
static const ProgramOptionsType *options;
static FILE *log_file;

static void send(uint32_t event, uint32_t a, uint32_t b, uint32_t c, uint32_t d)
{
    ProgressEventMessageType message;
    message.ProgressInd.SessionId = options->SessionId;
    message.ProgressInd.Event = event;
    message.ProgressInd.Start = a;
    message.ProgressInd.Size = b;
    message.ProgressInd.CurrentAddr = c;
    message.ProgressInd.Percent = d;
    if (log_file)
        fprintf(log_file, "event %u: %08X %08X %08X %08X\n", event, a, b, c, d);
    if (options->ProgressCallBackFunc)
        options->ProgressCallBackFunc(&message);
}

static uint32_t crc32(const uint8_t *data, uint32_t size)
{
    uint32_t crc = 0xFFFFFFFF;
    for (uint32_t i = 0; i < size; i++)
    {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++)
            crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
    }
    return ~crc;
}

static uint32_t *find_register(uint32_t address)
{
    for (unsigned i = 0; i < number_of_registers; i++)
        if (registers[i].Address == address)
            return &registers[i].Value;
    if (number_of_registers == NUMBER_OF_REGISTERS)
        return NULL;
    registers[number_of_registers].Address = address;
    registers[number_of_registers].Value = 0;
    return &registers[number_of_registers++].Value;
}

static void apply_patch_code(const PatchCodeCmdType *cmd)
{
    uint32_t *reg = find_register(cmd->Address);
    uint32_t value = cmd->Data;
    if (reg && cmd->Prim == WRITE16_REG_PC_CMD)
        *reg = value = cmd->Data & 0xFFFF;
    else if (reg && cmd->Prim == WRITE32_REG_PC_CMD)
        *reg = value;
    else if (reg && cmd->Prim == READ16_REG_PC_CMD)
        value = *reg & 0xFFFF;
    else if (reg && cmd->Prim == READ32_REG_PC_CMD)
        value = *reg;
    if (log_file)
        fprintf(log_file, "patch %u: %08X %08X -> %08X\n", cmd->Prim, cmd->Address, cmd->Data, value);
}

/* Reads the Intel-Hex file into image (0xFF where it has no data) and gives the range it fills. */
static uint32_t read_hex_file(const char *name, uint32_t *start, uint32_t *end)
{
    char line[1024];
    uint8_t record[sizeof line / 2];
    FILE *file = name ? fopen(name, "r") : NULL;
    uint32_t error = _NO_ERROR;

    if (!file)
        return IH_OPEN_INPUT_FILE_ERROR;
    memset(image, 0xFF, sizeof image);
    *start = MEMORY_SIZE;
    *end = 0;
    while (error == _NO_ERROR && fgets(line, sizeof line, file))
    {
        size_t length = strcspn(line, "\r\n"), count = 0;
        uint8_t sum = 0;
        if (length == 0)
            continue;
        if (line[0] != ':')
        {
            error = IH_HEX_SYNTAX_ERROR1_RHF;
            break;
        }
        for (size_t i = 1; i < length; i++)
            if (!isxdigit((unsigned char)line[i]))
                error = IH_SYNTAX_ERROR;
        if (error != _NO_ERROR)
            break;
        for (size_t i = 1; i + 1 < length; i += 2, count++)
        {
            unsigned byte;
            sscanf(&line[i], "%2x", &byte);
            record[count] = (uint8_t)byte;
            sum += (uint8_t)byte;
        }
        if (length % 2 == 0 || count < 5 || count != record[0] + 5u)
            error = IH_HEX_SYNTAX_ERROR2_RHF;
        else if (sum != 0)
            error = IH_RECORD_CHECKSUM_ERROR;
        else if (record[3] == 0x00)
        {
            uint32_t address = (record[1] << 8) | record[2];
            memcpy(&image[address], &record[4], record[0]);
            if (address < *start)
                *start = address;
            if (address + record[0] > *end)
                *end = address + record[0];
        }
        else if (record[3] == 0x01)
            break;
        else if (record[3] > 0x05)
            error = IH_UNKNOWN_RECORD_TYPE_ERROR;
        else if (record[3] != 0x05)
            error = IH_UNSUPPORTED_RECORD_TYPE_ERROR;
    }
    fclose(file);
    if (*start > *end)
        *start = *end = 0;
    return error;
}

static uint32_t program(void)
{
    uint32_t start, end, error;

    if (options->Target >= NUMBER_OF_TARGET_TYPES)
        return UNSUPPORTED_BMC_TYPE_ERROR;
    if ((error = read_hex_file(options->IntelHexFileName, &start, &end)) != _NO_ERROR)
        return error;

    send(TARGET_IN_BOOT_MODE_PROGRESS_EVENT, 0, 0, 0, 0);
    send(BEGIN_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT, 0, 0, 0, 0);
    send(END_DOWNLOAD_FLASHLOADER_PROGRSS_EVENT, 0, 0, 0, 0);

    for (uint32_t i = 0; i < options->NumberOfPatchCodeRecord; i++)
        apply_patch_code(&options->PatchCodeRecord[i]);

    if (options->OnlyProgramInUseRegions == SECTOR_ERASE_METHOD)
    {
        uint32_t first = start & ~(SECTOR_SIZE - 1);
        uint32_t size = ((end + SECTOR_SIZE - 1) & ~(SECTOR_SIZE - 1)) - first;
        send(BEGIN_ERASE_PROGRESS_EVENT, 0, 0, 0, 0);
        for (uint32_t sector = first; sector < first + size; sector += SECTOR_SIZE)
        {
            uint32_t length = sector + SECTOR_SIZE > MEMORY_SIZE ? MEMORY_SIZE - sector : SECTOR_SIZE;
            memset(&flash[sector], 0xFF, length);
            send(ERASE_SECTOR_PROGRESS_EVENT, first, size, sector, (sector + SECTOR_SIZE - first) * 100 / size);
        }
        send(END_ERASE_PROGRESS_EVENT, 0, 0, 0, 0);
    }
    else if (options->OnlyProgramInUseRegions == CHIP_ERASE_METHOD)
    {
        send(BEGIN_ERASE_PROGRESS_EVENT, 0, 0, 0, 0);
        memset(flash, 0xFF, sizeof flash);
        send(ERASE_CHIP_PROGRESS_EVENT, 0, sizeof flash, 0, 100);
        send(END_ERASE_PROGRESS_EVENT, 0, 0, 0, 0);
    }

    /* flash cells can only be cleared by programming: what was not erased keeps its zero bits */
    send(BEGIN_PROGRAMMING_PROGRSS_EVENT, 0, 0, 0, 0);
    for (uint32_t block = start; block < end; block += BLOCK_SIZE)
    {
        uint32_t length = block + BLOCK_SIZE > end ? end - block : BLOCK_SIZE;
        for (uint32_t i = block; i < block + length; i++)
            flash[i] &= image[i];
        send(PROGRAMMING_PROGRSS_EVENT, start, end - start, block, (block + length - start) * 100 / (end - start));
    }
    send(END_PROGRAMMING_PROGRSS_EVENT, 0, 0, 0, 0);

    uint32_t target_crc = crc32(&flash[start], end - start);
    uint32_t file_crc = crc32(&image[start], end - start);
    send(BEGIN_CALC_CRC32_PROGRESS_EVENT, 0, 0, 0, 0);
    send(CRC32_RESULT_PROGRESS_EVENT, target_crc, file_crc, 0, 0);
    send(target_crc == file_crc ? CRC32_OK_PROGRESS_EVENT : CRC32_ERROR_PROGRESS_EVENT, 0, 0, 0, 0);
    send(END_CALC_CRC32_PROGRESS_EVENT, 0, 0, 0, 0);
    return target_crc == file_crc ? _NO_ERROR : CRC32_IMAGE_ERROR;
}

uint32_t ProgramEntryPoint(const ProgramOptionsType *ProgramOptions)
{
    uint32_t error = _NO_ERROR;

    options = ProgramOptions;
    log_file = NULL;
    if (!flash_ready)
    {
        memset(flash, 0xFF, sizeof flash);
        flash_ready = 1;
    }
    if ((options->MailLogOn & 0x01)
        && !(log_file = options->LogFileName ? fopen(options->LogFileName, "w") : NULL))
        error = LOG_FILE_ACCESS_ERROR;
    send(THREAD_BEGIN_EVENT, 0, 0, 0, 0);
    if (error == _NO_ERROR)
        error = program();
    if (error != _NO_ERROR)
        send(ERROR_CODE_PROGRESS_EVENT, error, 0, 0, 0);
    send(THREAD_END_EVENT, 0, 0, 0, 0);
    if (log_file)
        fclose(log_file);
    log_file = NULL;
    return error;
}

typedef struct
{
    uint32_t CapabilityVersion;
    uint32_t Version;
    uint32_t Revision;
    uint32_t ProjectId;
    uint32_t BuildYear;
    uint32_t BuildMonth;
    uint32_t BuildDay;
    uint32_t BuildHour;
    uint32_t BuildMin;
    uint32_t BuildSec;
    char *NameStr;
} FlashLoaderCapabilityType;

/* Reports this library and when it was built. The caller's marshaler takes over NameStr and frees
 * it, so it is a fresh copy each time. */
uint32_t ReadFlashLoaderCapability(FlashLoaderCapabilityType *Capability)
{
    static const char months[] = "JanFebMarAprMayJunJulAugSepOctNovDec";
    char month[4];
    Capability->CapabilityVersion = 1;
    Capability->Version = 7;
    Capability->Revision = 0;
    Capability->ProjectId = 0;
    sscanf(__DATE__, "%3s %u %u", month, &Capability->BuildDay, &Capability->BuildYear);
    Capability->BuildMonth = (uint32_t)(strstr(months, month) - months) / 3 + 1;
    sscanf(__TIME__, "%u:%u:%u", &Capability->BuildHour, &Capability->BuildMin, &Capability->BuildSec);
    Capability->NameStr = strdup("FL7 stand-in (simulated board)");
    return _NO_ERROR;
}
