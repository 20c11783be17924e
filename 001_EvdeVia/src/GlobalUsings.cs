global using System.Windows;
