/*
 * Serializable asset holding an icon, a title and text sections, each with optional link text and
 * URL.
 */
using System;
using UnityEngine;

public class Readme : ScriptableObject {
  public Texture2D icon;
  public string title;
  public Section[] sections;
  public bool loadedLayout;

  [Serializable]
  public class Section {
    public string heading;
    public string text;
    public string linkText;
    public string url;
  }
}
