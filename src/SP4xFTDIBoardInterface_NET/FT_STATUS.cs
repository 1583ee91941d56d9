/*
 * Uint status codes numbered one by one from FT_OK at 0, so adding a member in the middle shifts
 * every later value; FT_NOT_IN_SYNC is 22.
 */
namespace SP4xFTDIBoardInterface_NET
{
	public enum FT_STATUS : uint
	{
		FT_OK = 0,
		FT_INVALID_HANDLE,
		FT_DEVICE_NOT_FOUND,
		FT_DEVICE_NOT_OPENED,
		FT_IO_ERROR,
		FT_INSUFFICIENT_RESOURCES,
		FT_INVALID_PARAMETER,
		FT_INVALID_BAUD_RATE,
		FT_DEVICE_NOT_OPENED_FOR_ERASE,
		FT_DEVICE_NOT_OPENED_FOR_WRITE,
		FT_FAILED_TO_WRITE_DEVICE,
		FT_EEPROM_READ_FAILED,
		FT_EEPROM_WRITE_FAILED,
		FT_EEPROM_ERASE_FAILED,
		FT_EEPROM_NOT_PRESENT,
		FT_EEPROM_NOT_PROGRAMMED,
		FT_INVALID_ARGS,
		FT_NOT_SUPPORTED,
		FT_OTHER_ERROR,
		/// <summary>
		/// FT_PINSETFAILED through FT_NOT_IN_SYNC take the values 19 to 22.
		/// </summary>
		FT_PINSETFAILED,
		FT_SP40NACK,
		FT_CRCERROR,
		FT_NOT_IN_SYNC
	};
}
