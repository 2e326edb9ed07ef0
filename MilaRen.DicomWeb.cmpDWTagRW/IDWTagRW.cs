/*
 * Defines a contract for a component that reads and edits the attributes of a DICOM file,
 * addressing each one by group and element, and private ones also by a creator string. A caller
 * opens a file, reads or sets values, steps through nested sequences, and finally closes the file,
 * choosing whether to commit its edits. Multi-valued attributes are handled as a first value
 * followed by next values for the same tag.
 */
namespace MilaRen.DicomWeb.cmpDWTagRW
{
	public interface IDWTagRW
	{
		/// <summary>
		/// Write-only; no getter is declared.
		/// </summary>
		int MergeAppID { set; }
		bool Open(string file);																								// 打开指定文件
		bool Open(string file, bool readUpToPixelDataOnly);													// 打开指定的文件,仅仅读取pixeldata之前的内容(快速)
		bool OpenMessage(string service, int command);							// 本方法只能在TagRW组件单独使用或在CMP中与MCMP组件一起使用时被调用。当属性写在文件的数据集中时无需调用！
		bool Close(bool CommitChanges);													// 关闭打开的文件
		bool SaveAs(string FileName);														// 将当前打开的文件另存为指定的文件，当前文件仍然保留（部分工具无此方法）
		bool CreateTag(int group, int element);													// 增加新的属性分组
		bool GetTags(out int group, out int element, out int VR, out int numValues);	// 返回顺序的属性标记
		bool GetTagInfo(int group, int element, out int VR, out int numValues);		// 返回属性有关的系统信息
		/// <summary>
		/// Private tags take a creator string and a byte element, so the element is limited to
		/// 0–255, unlike the int element of public tags.
		/// </summary>
		bool GetPrivateTagInfo(string creator, ushort group, byte element, out int VR, out int numValues);		//返回私有属性有关的系统信息
		string GetFirstTagValue(int group, int element, out bool bFound);							//获取属性值，并返回是否找到
		string GetNextTagValue(int group, int element);										// 返回下一个属性值（多值时使用）
		string GetFirstPrivateTagValue(string creator, ushort group, byte element, out bool bFound);			// 获取私有属性值
		string GetUnknownValue(string creator, ushort group, byte element, out int valueSize);
		bool SetPrivateTagVR(string creator, ushort group, byte element, MC_VR VR);		// 创建私有属性,VR必须合法
		bool SetFirstTagValue(int group, int element, string value);							//设置新的属性值
		bool SetFirstTagValue(uint tag, string value);
		bool SetNextTagValue(int group, int element, string value);							//设置新的属性值（多值属性时使用）
		bool SetNextTagValue(uint tag, string value);
		bool DeleteTags(int firstgroup, int firstelement, int lastgroup, int lastelement);		//删除连续范围的属性
		bool OpenSequence(int group, int element);											// 打开指定的序列属性
		bool NextSequence(int group, int element);												// 打开下一个序列属性（多个序列时）
		bool CloseSequence();																	// 关闭当前打开的序列属性
		bool CreatePrivateTag(string creator, int group, byte element, MC_VR VR);
		bool CreatePrivateTag(string creator, uint tag, MC_VR VR);
		bool DeletePrivateTag(string creator, int group, byte element);
		bool DeletePrivateTag(string creator, int tag);
		bool DeletePrivateTags(string creator, int group);
		bool SetFirstPrivateTagValue(string creator, int group, byte element, string value);
		bool SetFirstPrivateTagValue(string creator, uint tag, string value);
		bool SetNextPrivateTagValue(string creator, int group, byte element, string value);
		bool SetNextPrivateTagValue(string creator, uint tag, string value);
		/// <summary>
		/// The bool and string results carry no detail; these two members are the only ones that
		/// return a status code and its text.
		/// </summary>
		int GetStatus();
		string GetStatusText();
	}
}
