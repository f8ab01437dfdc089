/*
 * Keeps the system cursor's visibility in line with the CursorVisible field, applying it at start
 * and again every frame.
 */
using UnityEngine;

public class CursorManager : MonoBehaviour 
{
	private bool m_showCursor;
	public bool ShowCursor
	{
		get
		{
			return m_showCursor;
		}
		set
		{
			m_showCursor = value;
			if(value) Cursor.visible = true;
			else Cursor.visible = false;
		}
	}
	public bool CursorVisible = true;

	void Start()
	{
		ShowCursor = CursorVisible;
	}
	
	// Update is called once per frame
	void Update () 
	{
		ShowCursor = CursorVisible;
	}
}
