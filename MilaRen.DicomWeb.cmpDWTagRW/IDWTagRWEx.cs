/*
 * Adds a GetFirstTagValue without the found flag and a parameterless Close to IDWTagRW.
 */
namespace MilaRen.DicomWeb.cmpDWTagRW
{
	public interface IDWTagRWEx : IDWTagRW
	{
		string GetFirstTagValue(int group, int element);									//自动解析属性值（在需要的时候）
		bool Close();														// 关闭打开的文件（直接保存数据集）
	}
}
