/*
 * Holds update details as public fields: name, version, url, imgUrl, description, plus integer
 * force and frequency.
 */
using UnityEngine;

public class UpdateData
{
    public string description;
    public int force;
    public int frequency;
    public string imgUrl;
    public string name;
    public string url;
    public string version;
}
