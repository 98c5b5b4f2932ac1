using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds one Cut per camera viewpoint. The index into cutPerViewpoint matches the camera index
/// counted by Main.
/// </summary>
public class CutManager : MonoBehaviour
{
    public List<Cut> cutPerViewpoint = new List<Cut>();
    private string cutName = "";
    private string[] cutChoices = new string[] { "Window Cut", "Box Cut" };

    void Start()
    {
        this.transform.tag = "CutObject";
        cutName = getCutName();
        this.setCut();
    }

    //the chosen cut appraoch is defined in a menu and saved in the PlayerPrefs
    //this method is called after a geoemtry is valid
    //a cut is used for each view that was prepared
    public void setCut()
    {
        cutPerViewpoint = new List<Cut>();
        // The list is rebuilt from scratch on every call. If the cut name matches neither choice,
        // it stays empty and hasCuts returns false.
        for (int i = 0; i < GameObject.Find("Main").GetComponent<Main>().getCameraCount(); i++)
        {
            if (cutName.Equals("Window Cut"))
            {
                cutPerViewpoint.Add(new FreeformWindowCut(this.transform));
            }
            else if (cutName.Equals("Box Cut"))
            {
                cutPerViewpoint.Add(new BoxCut(this.transform));
            }
        }
    }

    /// <summary>
    /// There is no range check, so i must be below the camera count that was used in the last
    /// setCut.
    /// </summary>
    public Cut getCut(int i)
    {
        return this.cutPerViewpoint[i];
    }

    public bool hasCuts()
    {
        return this.cutPerViewpoint.Count > 0;
    }

    public void setCutName(string name)
    {
        this.cutName = name;
    }

    public string getNameOfGeo()
    {
        if (this.transform != null)
        {
            return this.transform.name;
        }
        else
            return "";

    }

    #region helper functions
    private string getCutName()
    {
        //if an object is created in play mode, then the playerPrefs contain no key for the cut.
        //the choice in PlayerPrefs is only saved on the hard drive if the unity-application is closed.
        if (cutName.Equals(""))
        {
            // The key is built from the object name, so objects that share a name also share the
            // stored choice. The stored int indexes cutChoices, so it must be 0 or 1.
            string key = this.transform.name + "_CM_choincesIndex";
            if (PlayerPrefs.HasKey(key))
            {
                cutName = cutChoices[PlayerPrefs.GetInt(key)];
            }
        }

        return cutName;
    }
    #endregion
}
