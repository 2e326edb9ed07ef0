/*
 * Numbers the DICOM value representation codes from 0 to 27; SetPrivateTagVR and CreatePrivateTag
 * take one to set a private tag's VR.
 */
namespace MilaRen.DicomWeb.cmpDWTagRW
{
	public enum MC_VR
	{
		AE = 0,
		AS = 1,
		CS = 2,
		DA = 3,
		DS = 4,
		DT = 5,
		IS = 6,
		LO = 7,
		LT = 8,
		PN = 9,
		SH = 10,
		ST = 11,
		TM = 12,
		UT = 13,
		UI = 14,
		SS = 15,
		US = 16,
		AT = 17,
		SL = 18,
		UL = 19,
		FL = 20,
		FD = 21,
		UNKNOWN_VR = 22,
		OB = 23,
		OW = 24,
		OL = 25,
		OF = 26,
		SQ = 27,
	}
}
