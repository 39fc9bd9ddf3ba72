using System;

[Serializable]
public class VideoFileList
{
	public string Filename;
	public string Thumb_Filename;
	public int LengthInSeconds;

	/*
		type: "get_video_list_response",
		status: 0,
		thumb_index: "A00_B222 - 0101-1416-31884-REC-06.VQ0",
		list: 
		[
		{
		filename: "A00_B222 - 0101-1416-31884-REC-13.735.264",
		start_date: "0101-1416",
		serial: "31884",
		length: "07.513",
		type: "1",
		model: "A00"
		},
		
		{
		filename: "A00_B222 - 0101-1416-31884-REC-10.510.264",
		start_date: "0101-1416",
		serial: "31884",
		length: "05.345",
		type: "1",
		model: "A00"
		},
*/

}
