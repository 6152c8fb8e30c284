/*
 * Keeps one scattering value for each group and resizes the list when the group count changes.
 */
using System.Collections.ObjectModel;

namespace Params
{
  public  class CrossSection
    {
      public System.Collections.ObjectModel.ObservableCollection<double> Scastter { get; set; }
      /// <summary>
      /// Starts with one zero per group; a zero or negative count gives an empty list.
      /// </summary>
      public CrossSection(int group)
      {
          Scastter = new ObservableCollection<double>();
          for (int i = 0; i < group; i++)
          {
              Scastter.Add(0.0);
          }
      }

      /// <summary>
      /// Growing appends zeros, and shrinking removes from the end, so the first newGroup values
      /// are kept. Cutting 5 values to 3 removes index 3 twice.
      /// </summary>
      public void Group_Changed(int newGroup)
      {
          int before = Scastter.Count;
          if (before < newGroup)
          {
              for (int i = before; i < newGroup; i++)
              {
                  Scastter.Add(0);
              }
          }
          else
          {
              if (before > newGroup)
              {
                  for (int i = 0; i < before - newGroup; i++)
                  {
                      Scastter.RemoveAt(newGroup);
                  }
              }
              
          }
      }
    }
}
