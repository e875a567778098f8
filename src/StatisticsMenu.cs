using UnityEngine;


/// <summary>
/// A derived class from the Menu class used for the statistics menu.
/// </summary>
public class StatisticsMenu : Menu
{
} // StatisticsMenu
