/*
 * Backs a scan-detection popup that gathers repeated detections of one DetectionType. The
 * constructor picks localized title and count-label strings for the type. AddDetection then counts
 * each later detection and records its time.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using UiBridge;
using EvdeViaTray.L10N;

namespace EvdeViaTray.ViewModels;

public partial class ScanDetectionNotificationViewModel : ObservableObject
{
    [ObservableProperty]
    private string _title;

    [ObservableProperty]
    private string _message;

    [ObservableProperty]
    private string _threatCountLabel;

    /// <summary>
    /// Starts at 1 because the constructor stands for the first detection, so two AddDetection
    /// calls make it 3.
    /// </summary>
    [ObservableProperty]
    private int _threatCount = 1;

    [ObservableProperty]
    private DateTime _lastThreatFound;

    /// <summary>
    /// Defaults to true; NotificationHandler sets it from the console mode through an object
    /// initializer after construction.
    /// </summary>
    [ObservableProperty]
    private bool _isCheckDetailEnabled = true;

    public DetectionType Type { get; }
    /// <summary>
    /// Set once to the first detection's time, and AddDetection never changes it.
    /// </summary>
    private DateTime FirstThreatFound { get; }

    public ScanDetectionNotificationViewModel(DetectionType type, string message, DateTime lastThreatFound)
    {
        Type = type;
        Message = message;
        LastThreatFound = lastThreatFound;
        FirstThreatFound = lastThreatFound;
        switch (type)
        {
            case DetectionType.AntiMalware:
                Title = Resources.ThreatDetectionAMTitle;
                ThreatCountLabel = Resources.ThreatDetectionAMCountLabel;
                break;
            case DetectionType.WebReputation:
                Title = Resources.ThreatDetectionWRTitle;
                ThreatCountLabel = Resources.ThreatDetectionWRCountLabel;
                break;
            case DetectionType.NetworkVirus:
                Title = Resources.ThreatDetectionFWTitle;
                ThreatCountLabel = Resources.ThreatDetectionFWCountLabel;
                break;
            case DetectionType.DeviceControl:
                Title = Resources.ThreatDetectionDCTitle;
                ThreatCountLabel = Resources.ThreatDetectionDCCountLabel;
                break;
            // Any detection type not listed above falls back to the anti-malware strings.
            default:
                Title = Resources.ThreatDetectionAMTitle;
                ThreatCountLabel = Resources.ThreatDetectionAMCountLabel;
                break;
        }
    }

    public void AddDetection(DateTime lastThreatFound)
    {
        ThreatCount++;
        LastThreatFound = lastThreatFound;
    }
}
