/*
 * A floor plan: a named background image with a scale and the physical objects placed on it. The
 * plan's State follows the highest state among its objects' outputs, updated from each output's
 * StateChanged event and announced to the plan's own subscribers on each set. A rise to warning
 * level or above also moves the main view to that object. Name, image path and scale are written
 * to and read from one XML element.
 */
using System;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Collections.Generic;

namespace ContManager
{
  public class Plan
  {
    private string KPlanTag = "Plan";
    private string KPlanImagePathAttr = "imgPath";
    private string KNameAttr = "name";
    private string KScaleAttr = "scale";

    public Plan()
    {
    }

    /// <summary>
    /// Loads the image immediately from the given path.
    /// </summary>
    public Plan(string name, string imagePath)
    {
      _img = Image.FromFile(imagePath);
      _imgPath = imagePath;
      _name = name;
    }

    private string _name = "План";
    public string Name
    {
      get { return _name; }
      set { _name = value; }
    }

    private Image _img;
    private string _imgPath;
    public Image PlanImage
    {
      get { return _img; }
      set { _img = value; }
    }

    private float _scale = 1.0f;
    public float Scale
    {
      get { return _scale; }
      set { _scale = value; }
    }

    private IList<PhysicalManager> _objects = new List<PhysicalManager>(100);

    /// <summary>
    /// Subscribes to the object's output so its state changes reach Model_StateChanged;
    /// RemoveObject undoes both steps.
    /// </summary>
    public void AddObject(PhysicalManager o)
    {
      _objects.Add(o);
      o.RelatedOutput.StateChanged += this.Model_StateChanged;
    }

    #region state calculation

    public delegate void StateChangeDelegate(Plan mod);

    private int floorState = 0;

    private StateChangeDelegate subscribers;

    public event StateChangeDelegate StateChanged
    {
      add { subscribers += value; }
      remove { subscribers -= value; }
    }

    /// <summary>
    /// Setting notifies subscribers even when the value is unchanged.
    /// </summary>
    public int State
    {
      get { return floorState; }
      set
      {
        floorState = value;
        if (subscribers != null)
        {
          subscribers(this);
        }
      }
    }

    #endregion state calculation

    /// <summary>
    /// A rise above the current plan state is taken directly; otherwise the maximum is recomputed
    /// over all objects, because the output that changed may have held the maximum. E.g. outputs at
    /// 1 and 3, with the second dropping to 0, give plan state 1.
    /// </summary>
    private void Model_StateChanged(OutputChannel mod)
    {
      MonitorUI.MainPhysicalView.Invalidate();

      if (floorState < mod.State)
      {
        State = mod.State;
        if (mod.State >= (int)EventType.EWarning)
        {
          MonitorUI.MainPhysicalView.NavigateTo(mod.PhysicalPoint);
        }
      }
      else
      {
        int s = _objects[0].RelatedOutput.State;
        for (int i = 1; i < _objects.Count; i++)
        {
          if (s < _objects[i].RelatedOutput.State)
            s = _objects[i].RelatedOutput.State;
        }

        State = s;
      }
    }

    public bool RemoveObject(PhysicalManager o)
    {
      o.RelatedOutput.StateChanged -= this.Model_StateChanged;
      return _objects.Remove(o);
    }

    public int GetObjectsCount()
    {
      return _objects.Count;
    }

    public PhysicalManager GetObject(int index)
    {
      return _objects[index];
    }

    /// <summary>
    /// Adds one Plan element under listRoot, storing only the image path and not the image itself.
    /// </summary>
    public void SaveToXml(XmlNode listRoot, XmlDocument doc)
    {
      XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, KPlanTag, null);

      XmlAttribute a = doc.CreateAttribute(KNameAttr);
      a.Value = Name;
      rootNode.Attributes.Append(a);

      a = doc.CreateAttribute(KPlanImagePathAttr);
      a.Value = _imgPath;
      rootNode.Attributes.Append(a);

      a = doc.CreateAttribute(KScaleAttr);
      // Written with the current culture, the same culture Single.Parse uses in LoadFromXml.
      a.Value = Scale.ToString();
      rootNode.Attributes.Append(a);

      listRoot.AppendChild(rootNode);
    }

    /// <summary>
    /// Ignores nodes not named Plan and leaves properties whose attributes are absent unchanged.
    /// </summary>
    public void LoadFromXml(XmlNode pNode)
    {
      if (pNode.Name.Equals(KPlanTag))
      {
        if (pNode.Attributes[KNameAttr] != null)
          Name = pNode.Attributes[KNameAttr].Value;

        if (pNode.Attributes[KPlanImagePathAttr] != null)
        {
          string path = pNode.Attributes[KPlanImagePathAttr].Value;
          Image img = null;
          string tryPath = path;
          // A path that does not exist as given is tried relative to the last project directory.
          // If neither exists, FileNotFoundException is thrown before the image and path are
          // changed.
          if (!File.Exists(path))
          {
            tryPath = Properties.Settings.Default.LastProjectDirectory + @"\" + path;
          }
          if (File.Exists(tryPath))
          {
            img = Image.FromFile(tryPath);
          }
          else
          {
            throw new FileNotFoundException("Изображение не найдено: " + path);
          }
          PlanImage = img;
          // The resolved path is kept, so the next save writes it in place of the original
          // attribute value.
          _imgPath = tryPath;
        }

        if (pNode.Attributes[KScaleAttr] != null)
          Scale = Single.Parse(pNode.Attributes[KScaleAttr].Value);
      }
    }
  }
}
