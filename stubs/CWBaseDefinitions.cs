// Stand-in for the DTM framework's definitions (CWBaseDefinitions): FDT states, data sets, data
// types and the frame's message box values.
using System;

namespace CWBaseDefinitions
{
  public enum FDT_STATE
  {
    FS_DTMSTARTING,
    FS_OFFLINE,
    FS_GOINGONLINE,
    FS_ONLINE,
    FS_PHYSICALDEVICEOFFLINE,
    FS_PHYSICALDEVICEONLINE,
    FS_DISCONNECTED,
    FS_SHUTDOWN,
  }

  // One data set under the names of several framework versions: 0 offline, 1 online (device).
  public enum DATASET
  {
    INPUT_DATA = 0,
    OFFLINE = 0,
    DATASET_PRM = 0,
    DS_OFFLINE = 0,
    ONLINE = 1,
    DATASET_SPM = 1,
    DS_DEVICE = 1,
  }

  public enum DATATYPES
  {
    DATATYPE_BYTE,
    VT_UNSIGNED8 = DATATYPE_BYTE,
    DATATYPE_UINT,
    VT_UNSIGNED16 = DATATYPE_UINT,
    DATATYPE_INT,
    VT_UNSIGNED32 = DATATYPE_INT,
    DATATYPE_SHORT,
    VT_INTEGER16 = DATATYPE_SHORT,
    DATATYPE_FLOAT,
    VT_REAL32 = DATATYPE_FLOAT,
    DATATYPE_ASCIISTRING,
  }

  public enum HANDLING
  {
    HNDL_MANUAL,
    HNDL_READ,
    HNDL_READWRITE,
  }

  public enum OBJECT_STATUS
  {
    OS_NOT_SET,
    OS_OK,
    OS_CHANGED,
    OS_ERROR,
  }

  public enum STATUS
  {
    FDT_S_FUNC_OFFLINE,
    FDT_S_FUNC_DEVICEONLINE,
  }

  [Flags]
  public enum FEATURE
  {
    FDT_FEATURE_PRIVATE_DIALOG = 1,
    FDT_FEATURE_PRINT_FUNC = 2,
  }

  public enum MSGBOXTYPE
  {
    MT_UNDEFINED,
    MT_INFORMATION,
    MT_WARNING,
    MT_ERROR,
    MT_QUESTION,
  }

  public enum MSGBOXBTNGROUP
  {
    MBG_UNDEFINED,
    MBG_OK,
    MBG_OK_CANCEL,
    MBG_YES_NO,
    MBG_YES_NO_CANCEL,
    MBG_RETRY_ABORT_IGNORE,
    MBG_ABORT_RETRY_IGNORE,
  }

  public enum MSGBOXBTN
  {
    FDT_BUTTON_UNDEFINED,
    FDT_BUTTON_ABORT,
    FDT_BUTTON_CANCEL,
    FDT_BUTTON_IGNORE,
    FDT_BUTTON_NO,
    FDT_BUTTON_OK,
    FDT_BUTTON_RETRY,
    FDT_BUTTON_YES,
  }
}
