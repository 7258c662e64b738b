/*
 * Plain room record; only bVacancy has an initial value, true.
 */
namespace GarbeZa
{
	public class CRoom
	{
        public short iRoomId;
        public string sRoomName;
        public bool bClean;
        public short iBlockSort;
        public bool bVacancy = true;
	}
}
