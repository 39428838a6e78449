/*
 * Backs the removal step where the user enters the buyer's participant, region and herd codes.
 * Initialise copies any codes already on the removal event into string fields and validates them.
 * The setters then report each edit through FieldValueChanged, UpdateValidation rechecks the three
 * codes, and UpdateEvent writes them back to the event as a string and two integers. CanNext and
 * DialogContentForError read the result of the most recent UpdateValidation call, so that call has
 * to follow any edit before either is read.
 */
using DORVIREN.MINDAMobile.Core.Domain;
using DORVIREN.MINDAMobile.Core.Domain.Events;
using DORVIREN.MINDAMobile.Core.Services;
using DORVIREN.MINDASuite.Core;

namespace DORVIREN.MINDAMobile.Core.ViewModels;

public class RemovalBuyerDetailsViewModel : AnimalEventStepBaseViewModel<RemovalEvent>
{
  public string Title => "Buyer details";

  /// <summary>
  /// UpdateValidation accepts only these region values, so "7", "8" and "10" fail.
  /// </summary>
  private int[] ValidRegionCodes = { 1, 2, 3, 4, 5, 6, 9 };

  private string _participantCode;
  private string _regionCode;
  private string _herdCode;
  private RemovalValidationResult _validationResult;

  public event EventHandler<string> FieldValueChanged;

  public string ParticipantCode
  {
    get => _participantCode;

    set
    {
      // The stored code is kept uppercased, so typing "ab" over a stored "AB" is treated as no
      // change and raises no event.
      if (_participantCode == value.ToUpper())
      {
        return;
      }

      _participantCode = value.ToUpper();
      // The string argument is always null, so handlers learn only that some field changed, and
      // validation is not rerun here.
      FieldValueChanged?.Invoke(this, null);
    }
  }

  public string RegionCode
  {
    get => _regionCode;

    set
    {
      if (_regionCode == value)
      {
        return;
      }

      _regionCode = value;
      FieldValueChanged?.Invoke(this, null);
    }
  }

  public string HerdCode
  {
    get => _herdCode;

    set
    {
      if (_herdCode == value)
      {
        return;
      }

      _herdCode = value;
      FieldValueChanged?.Invoke(this, null);
    }
  }

  public bool EmptyFields => string.IsNullOrWhiteSpace(_participantCode) && string.IsNullOrWhiteSpace(_regionCode) && string.IsNullOrWhiteSpace(_herdCode);

  /// <summary>
  /// EmptyFields needs all three codes blank, but this is true once any one is blank, and it gates
  /// CanNext.
  /// </summary>
  public bool AnyFieldEmpty => string.IsNullOrWhiteSpace(_participantCode) || string.IsNullOrWhiteSpace(_regionCode) || string.IsNullOrWhiteSpace(_herdCode);

  public RemovalValidationResult ValidationResult => _validationResult;

  public bool CanNext => !AnyFieldEmpty && (_validationResult == RemovalValidationResult.Valid);

  public bool IsNaitEnrolled => _session.NaitEnrolled;

  public RemovalBuyerDetailsViewModel(DataContext dataContext, ApplicationSettings settings) : base(dataContext, settings)
  {

  }

  public void Initialise()
  {
    LoadDataFromEvent();
    UpdateValidation();
  }

  public void UpdateValidation()
  {
    // Checks run participant, then region, then herd, and only the first failure is kept, e.g.
    // region "7" with herd "0123" yields RegionCodeInvalid alone.
    if (!DomainHelper.BirthIDPrefixRegex.IsMatch(_participantCode))
    {
      _validationResult = RemovalValidationResult.ParticipantCodeInvalid;
      return;
    }

    if (!int.TryParse(_regionCode, out var regionCode) || !ValidRegionCodes.Contains(regionCode))
    {
      _validationResult = RemovalValidationResult.RegionCodeInvalid;
      return;
    }

    // A herd code must parse as an int and must not begin with a zero, so "0123" parses but fails
    // and "12a" fails to parse.
    if (!int.TryParse(_herdCode, out var herdCode) || _herdCode.StartsWith("0", StringComparison.InvariantCulture))
    {
      _validationResult = RemovalValidationResult.HerdCodeInvalid;
      return;
    }

    _validationResult = RemovalValidationResult.Valid;
  }

  private void LoadDataFromEvent()
  {
    // Fields are written directly rather than through the setters, so no FieldValueChanged fires
    // and the participant code is not uppercased here. Null event values become empty strings.
    _participantCode = Event.Data.BuyerParticipantCode ?? string.Empty;
    _regionCode = Event.Data.BuyerRegionCode?.ToString() ?? string.Empty;
    _herdCode = Event.Data.BuyerHerdCode?.ToString() ?? string.Empty;
  }

  public void UpdateEvent()
  {
    // Blank or unparsable entries are stored as null, e.g. a region of "" or "x" clears
    // BuyerRegionCode.
    Event.Data.BuyerParticipantCode = string.IsNullOrEmpty(_participantCode) ? null : _participantCode.ToUpperInvariant();
    Event.Data.BuyerRegionCode = int.TryParse(_regionCode, out var regionCode) ? regionCode : null;
    Event.Data.BuyerHerdCode = int.TryParse(_herdCode, out var herdCode) ? herdCode : null;
  }

  public DialogContent DialogContentForError()
  {
    // Region and herd failures share the herd-code dialog. Calling this while the result is Valid
    // throws an ArgumentException.
    return _validationResult switch
    {
      RemovalValidationResult.ParticipantCodeInvalid => InvalidParticipantCodeDialog,
      RemovalValidationResult.RegionCodeInvalid or RemovalValidationResult.HerdCodeInvalid => InvalidHerdCodeDialog,
      _ => throw new ArgumentException("Removal: tried to get dialog for bad result")
    };
  }

  public DialogContent SkipDialog
  {
    get
    {
      return new DialogContent
      {
        Title = "No buyer details",
        Message = "Please email support@herdrecords.example with a list of the animals that you require Animal Location Transfer Certificates for and please include your MINDA Participant Code in the email.",
        NegativeButtonText = "Enter buyer details",
        PositiveButtonText = "Skip anyway"
      };
    }
  }

  public DialogContent InvalidParticipantCodeDialog
  {
    get
    {
      return new DialogContent
      {
        Title = "Invalid participant code",
        Message = "The participant code entered is in an invalid format.",
        NegativeButtonText = "Re-type code"
      };
    }
  }

  public DialogContent InvalidHerdCodeDialog
  {
    get
    {
      return new DialogContent
      {
        Title = "Invalid herd code",
        Message = "The herd code entered is in an invalid format.",
        NegativeButtonText = "Re-type code"
      };
    }
  }
}
