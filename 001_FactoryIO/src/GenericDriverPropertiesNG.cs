/*
 * Base page for drivers whose settings are a count and an offset for each of bit, float, int and
 * numeric inputs and outputs. A subclass must set genericDriverProxy before this Awake runs. Awake
 * looks up whichever optional child controls exist, and every later step skips the ones not found.
 * UpdateContents copies proxy values into the fields as text, CheckControls rewrites parseable
 * fields with the proxy's clamped value, and Apply writes parseable fields back to the proxy. Text
 * that isn't a valid Int32 is left as typed by CheckControls and ignored by Apply.
 */
using System;
using FactoryIO.Scripting;
using UnityEngine;

public abstract class GenericDriverPropertiesNG : DriverPropertiesNG
{
    protected override void Awake()
    {
        // driverProxy is copied from genericDriverProxy before base.Awake so the base holds the
        // subclass's proxy during its own Awake. If genericDriverProxy is still null, null is
        // passed on and the name lookup below throws.
        driverProxy = genericDriverProxy;
        base.Awake();

        // The localization key is built from the proxy's name, e.g. a proxy named Foo looks up
        // "$DW_DRIVER_Foo".
        DriverName = Localization.Get(
            string.Format("$DW_DRIVER_{0}", genericDriverProxy.name));

        // Each control is optional. Transform.Find returns null for a missing child, the field
        // stays null, and the Unity truth tests in the other methods skip it, so a page's
        // hierarchy only needs the children it shows.
        if (transform.Find("BitInputLabel"))
        {
            bitInputLabel = transform.Find("BitInputLabel")
                                    .GetComponent<UILabel>();
        }

        if (transform.Find("BitOutputLabel"))
        {
            bitOutputLabel = transform.Find("BitOutputLabel")
                                    .GetComponent<UILabel>();
        }

        if (transform.Find("FloatInputLabel"))
        {
            floatInputLabel = transform.Find("FloatInputLabel")
                                      .GetComponent<UILabel>();
        }

        if (transform.Find("FloatOutputLabel"))
        {
            floatOutputLabel = transform.Find("FloatOutputLabel")
                                       .GetComponent<UILabel>();
        }

        if (transform.Find("IntInputLabel"))
        {
            intInputLabel = transform.Find("IntInputLabel")
                                    .GetComponent<UILabel>();
        }

        if (transform.Find("IntOutputLabel"))
        {
            intOutputLabel = transform.Find("IntOutputLabel")
                                     .GetComponent<UILabel>();
        }

        if (transform.Find("NumericInputLabel"))
        {
            numericInputLabel = transform.Find("NumericInputLabel")
                                        .GetComponent<UILabel>();
        }

        if (transform.Find("NumericOutputLabel"))
        {
            numericOutputLabel = transform.Find("NumericOutputLabel")
                                         .GetComponent<UILabel>();
        }

        // Count fields. A misspelt child name leaves the field null with no error, so that setting
        // is never shown, checked or applied.
        if (transform.Find("BitInputCountInput"))
        {
            bitInputCountInput = transform.Find("BitInputCountInput")
                                         .GetComponent<UIInput>();
        }

        if (transform.Find("BitOutputCountInput"))
        {
            bitOutputCountInput = transform.Find("BitOutputCountInput")
                                          .GetComponent<UIInput>();
        }

        if (transform.Find("FloatInputCountInput"))
        {
            floatInputCountInput = transform.Find("FloatInputCountInput")
                                           .GetComponent<UIInput>();
        }

        if (transform.Find("FloatOutputCountInput"))
        {
            floatOutputCountInput = transform.Find("FloatOutputCountInput")
                                            .GetComponent<UIInput>();
        }

        if (transform.Find("IntInputCountInput"))
        {
            intInputCountInput = transform.Find("IntInputCountInput")
                                         .GetComponent<UIInput>();
        }

        if (transform.Find("IntOutputCountInput"))
        {
            intOutputCountInput = transform.Find("IntOutputCountInput")
                                          .GetComponent<UIInput>();
        }

        if (transform.Find("NumericInputCountInput"))
        {
            numericInputCountInput = transform.Find("NumericInputCountInput")
                                              .GetComponent<UIInput>();
        }

        if (transform.Find("NumericOutputCountInput"))
        {
            numericOutputCountInput = transform.Find("NumericOutputCountInput")
                                               .GetComponent<UIInput>();
        }

        // Offset fields, found the same way as the counts and just as optional.
        if (transform.Find("BitInputOffsetInput"))
        {
            bitInputOffsetInput = transform.Find("BitInputOffsetInput")
                                          .GetComponent<UIInput>();
        }

        if (transform.Find("BitOutputOffsetInput"))
        {
            bitOutputOffsetInput = transform.Find("BitOutputOffsetInput")
                                           .GetComponent<UIInput>();
        }

        if (transform.Find("FloatInputOffsetInput"))
        {
            floatInputOffsetInput = transform.Find("FloatInputOffsetInput")
                                            .GetComponent<UIInput>();
        }

        if (transform.Find("FloatOutputOffsetInput"))
        {
            floatOutputOffsetInput = transform.Find("FloatOutputOffsetInput")
                                             .GetComponent<UIInput>();
        }

        if (transform.Find("IntInputOffsetInput"))
        {
            intInputOffsetInput = transform.Find("IntInputOffsetInput")
                                          .GetComponent<UIInput>();
        }

        if (transform.Find("IntOutputOffsetInput"))
        {
            intOutputOffsetInput = transform.Find("IntOutputOffsetInput")
                                           .GetComponent<UIInput>();
        }

        if (transform.Find("NumericInputOffsetInput"))
        {
            numericInputOffsetInput = transform.Find("NumericInputOffsetInput")
                                               .GetComponent<UIInput>();
        }

        if (transform.Find("NumericOutputOffsetInput"))
        {
            numericOutputOffsetInput =
                transform.Find("NumericOutputOffsetInput")
                         .GetComponent<UIInput>();
        }
    }

    /// <summary>
    /// Refreshes the page from the proxy: base fields first, then each present count and offset
    /// field gets the proxy value as decimal text, e.g. a bit_input_count of 16 shows "16".
    /// </summary>
    public override void UpdateContents()
    {
        base.UpdateContents();

        // Text already typed into a field is replaced here, so calling UpdateContents before Apply
        // discards those unapplied edits.
        if (bitInputCountInput)
        {
            bitInputCountInput.value = genericDriverProxy.bit_input_count
                                                         .ToString();
        }

        if (bitOutputCountInput)
        {
            bitOutputCountInput.value = genericDriverProxy.bit_output_count
                                                          .ToString();
        }

        if (floatInputCountInput)
        {
            floatInputCountInput.value = genericDriverProxy.float_input_count
                                                           .ToString();
        }

        if (floatOutputCountInput)
        {
            floatOutputCountInput.value = genericDriverProxy.float_output_count
                                                            .ToString();
        }

        if (intInputCountInput)
        {
            intInputCountInput.value = genericDriverProxy.int_input_count
                                                         .ToString();
        }

        if (intOutputCountInput)
        {
            intOutputCountInput.value = genericDriverProxy.int_output_count
                                                          .ToString();
        }

        if (numericInputCountInput)
        {
            numericInputCountInput.value =
                genericDriverProxy.numeric_input_count.ToString();
        }

        if (numericOutputCountInput)
        {
            numericOutputCountInput.value =
                genericDriverProxy.numeric_output_count.ToString();
        }

        if (bitInputOffsetInput)
        {
            bitInputOffsetInput.value = genericDriverProxy.bit_input_offset
                                                          .ToString();
        }

        if (bitOutputOffsetInput)
        {
            bitOutputOffsetInput.value = genericDriverProxy.bit_output_offset
                                                           .ToString();
        }

        if (floatInputOffsetInput)
        {
            floatInputOffsetInput.value = genericDriverProxy.float_input_offset
                                                            .ToString();
        }

        if (floatOutputOffsetInput)
        {
            floatOutputOffsetInput.value =
                genericDriverProxy.float_output_offset.ToString();
        }

        if (intInputOffsetInput)
        {
            intInputOffsetInput.value = genericDriverProxy.int_input_offset
                                                          .ToString();
        }

        if (intOutputOffsetInput)
        {
            intOutputOffsetInput.value = genericDriverProxy.int_output_offset
                                                           .ToString();
        }

        if (numericInputOffsetInput)
        {
            numericInputOffsetInput.value =
                genericDriverProxy.numeric_input_offset.ToString();
        }

        if (numericOutputOffsetInput)
        {
            numericOutputOffsetInput.value =
                genericDriverProxy.numeric_output_offset.ToString();
        }
    }

    /// <summary>
    /// Validates without committing. For each present field whose text parses as an Int32, the text
    /// is replaced by the proxy's clamp_ result for that setting, so the corrected value shows
    /// before Apply. If clamp_bit_input_count capped at 64, "100" would become "64".
    /// </summary>
    public override void CheckControls()
    {
        base.CheckControls();
        // intValue is shared by every check below, but each branch reads it only after its own
        // TryParse succeeded, so a value from an earlier field never reaches a later one.
        int intValue;

        // TryParse with default settings accepts surrounding whitespace and a leading sign, so "
        // -5 " parses to -5 and goes to the clamp. Empty text, letters, decimals, or numbers
        // beyond Int32 range such as "3000000000" fail, and the text is left as typed.
        if (bitInputCountInput && Int32.TryParse(bitInputCountInput.value,
                                                 out intValue))
        {
            // The field is rewritten even when the clamp returns the same number, which also
            // normalizes the text, e.g. " 007" becomes "7".
            bitInputCountInput.value = genericDriverProxy
                                       .clamp_bit_input_count(intValue)
                                       .ToString();
        }

        if (bitOutputCountInput && Int32.TryParse(bitOutputCountInput.value,
                                                  out intValue))
        {
            bitOutputCountInput.value = genericDriverProxy
                                        .clamp_bit_output_count(intValue)
                                        .ToString();
        }

        if (floatInputCountInput && Int32.TryParse(floatInputCountInput.value,
                                                   out intValue))
        {
            floatInputCountInput.value = genericDriverProxy
                                         .clamp_float_input_count(intValue)
                                         .ToString();
        }

        if (floatOutputCountInput &&
            Int32.TryParse(floatOutputCountInput.value, out intValue))
        {
            floatOutputCountInput.value = genericDriverProxy
                                          .clamp_float_output_count(intValue)
                                          .ToString();
        }

        if (intInputCountInput && Int32.TryParse(intInputCountInput.value,
                                                 out intValue))
        {
            intInputCountInput.value = genericDriverProxy
                                       .clamp_int_input_count(intValue)
                                       .ToString();
        }

        if (intOutputCountInput && Int32.TryParse(intOutputCountInput.value,
                                                  out intValue))
        {
            intOutputCountInput.value = genericDriverProxy
                                        .clamp_int_output_count(intValue)
                                        .ToString();
        }

        if (numericInputCountInput &&
            Int32.TryParse(numericInputCountInput.value, out intValue))
        {
            numericInputCountInput.value = genericDriverProxy
                                           .clamp_numeric_input_count(intValue)
                                           .ToString();
        }

        if (numericOutputCountInput &&
            Int32.TryParse(numericOutputCountInput.value, out intValue))
        {
            numericOutputCountInput.value = genericDriverProxy
                                            .clamp_numeric_output_count(
                                                intValue)
                                            .ToString();
        }

        // Each offset is clamped by its own clamp_*_offset call on its value alone; nothing in
        // this method combines an offset with its count.
        if (bitInputOffsetInput && Int32.TryParse(bitInputOffsetInput.value,
                                                  out intValue))
        {
            bitInputOffsetInput.value = genericDriverProxy
                                        .clamp_bit_input_offset(intValue)
                                        .ToString();
        }

        if (bitOutputOffsetInput && Int32.TryParse(bitOutputOffsetInput.value,
                                                   out intValue))
        {
            bitOutputOffsetInput.value = genericDriverProxy
                                         .clamp_bit_output_offset(intValue)
                                         .ToString();
        }

        if (floatInputOffsetInput &&
            Int32.TryParse(floatInputOffsetInput.value, out intValue))
        {
            floatInputOffsetInput.value = genericDriverProxy
                                          .clamp_float_input_offset(intValue)
                                          .ToString();
        }

        if (floatOutputOffsetInput &&
            Int32.TryParse(floatOutputOffsetInput.value, out intValue))
        {
            floatOutputOffsetInput.value = genericDriverProxy
                                           .clamp_float_output_offset(intValue)
                                           .ToString();
        }

        if (intInputOffsetInput && Int32.TryParse(intInputOffsetInput.value,
                                                  out intValue))
        {
            intInputOffsetInput.value = genericDriverProxy
                                        .clamp_int_input_offset(intValue)
                                        .ToString();
        }

        if (intOutputOffsetInput && Int32.TryParse(intOutputOffsetInput.value,
                                                   out intValue))
        {
            intOutputOffsetInput.value = genericDriverProxy
                                         .clamp_int_output_offset(intValue)
                                         .ToString();
        }

        if (numericInputOffsetInput &&
            Int32.TryParse(numericInputOffsetInput.value, out intValue))
        {
            numericInputOffsetInput.value = genericDriverProxy
                                            .clamp_numeric_input_offset(
                                                intValue)
                                            .ToString();
        }

        if (numericOutputOffsetInput &&
            Int32.TryParse(numericOutputOffsetInput.value, out intValue))
        {
            // Last check. This method assigns only to the fields' text; the proxy's settings are
            // assigned in Apply.
            numericOutputOffsetInput.value = genericDriverProxy
                                             .clamp_numeric_output_offset(
                                                 intValue)
                                             .ToString();
        }
    }

    /// <summary>
    /// Commits the page: base settings first, then each present field whose text parses is assigned
    /// to the matching proxy property. A field that fails to parse is skipped, and the proxy keeps
    /// its earlier value for it.
    /// </summary>
    public override void Apply()
    {
        base.Apply();
        // As in CheckControls, intValue is read only after a successful parse.
        int intValue;

        // Parsed values go to the proxy with no clamp here. Within this class only CheckControls
        // calls the clamp_ methods, so it is the step that brings an out-of-range entry into
        // range.
        if (bitInputCountInput && Int32.TryParse(bitInputCountInput.value,
                                                 out intValue))
        {
            genericDriverProxy.bit_input_count = intValue;
        }

        if (bitOutputCountInput && Int32.TryParse(bitOutputCountInput.value,
                                                  out intValue))
        {
            genericDriverProxy.bit_output_count = intValue;
        }

        if (floatInputCountInput && Int32.TryParse(floatInputCountInput.value,
                                                   out intValue))
        {
            genericDriverProxy.float_input_count = intValue;
        }

        if (floatOutputCountInput &&
            Int32.TryParse(floatOutputCountInput.value, out intValue))
        {
            genericDriverProxy.float_output_count = intValue;
        }

        if (intInputCountInput && Int32.TryParse(intInputCountInput.value,
                                                 out intValue))
        {
            genericDriverProxy.int_input_count = intValue;
        }

        if (intOutputCountInput && Int32.TryParse(intOutputCountInput.value,
                                                  out intValue))
        {
            genericDriverProxy.int_output_count = intValue;
        }

        if (numericInputCountInput &&
            Int32.TryParse(numericInputCountInput.value, out intValue))
        {
            genericDriverProxy.numeric_input_count = intValue;
        }

        if (numericOutputCountInput &&
            Int32.TryParse(numericOutputCountInput.value, out intValue))
        {
            genericDriverProxy.numeric_output_count = intValue;
        }

        // Offset properties follow the same parse-or-skip rule. An empty offset field leaves the
        // proxy's offset as it was rather than setting it to 0.
        if (bitInputOffsetInput && Int32.TryParse(bitInputOffsetInput.value,
                                                  out intValue))
        {
            genericDriverProxy.bit_input_offset = intValue;
        }

        if (bitOutputOffsetInput && Int32.TryParse(bitOutputOffsetInput.value,
                                                   out intValue))
        {
            genericDriverProxy.bit_output_offset = intValue;
        }

        if (floatInputOffsetInput &&
            Int32.TryParse(floatInputOffsetInput.value, out intValue))
        {
            genericDriverProxy.float_input_offset = intValue;
        }

        if (floatOutputOffsetInput &&
            Int32.TryParse(floatOutputOffsetInput.value, out intValue))
        {
            genericDriverProxy.float_output_offset = intValue;
        }

        if (intInputOffsetInput && Int32.TryParse(intInputOffsetInput.value,
                                                  out intValue))
        {
            genericDriverProxy.int_input_offset = intValue;
        }

        if (intOutputOffsetInput && Int32.TryParse(intOutputOffsetInput.value,
                                                   out intValue))
        {
            genericDriverProxy.int_output_offset = intValue;
        }

        if (numericInputOffsetInput &&
            Int32.TryParse(numericInputOffsetInput.value, out intValue))
        {
            genericDriverProxy.numeric_input_offset = intValue;
        }

        if (numericOutputOffsetInput &&
            Int32.TryParse(numericOutputOffsetInput.value, out intValue))
        {
            genericDriverProxy.numeric_output_offset = intValue;
        }
    }

    /// <summary>
    /// Supplied by the subclass before base Awake. Awake copies it into driverProxy, and all count
    /// and offset reads, clamps and writes here go through it.
    /// </summary>
    protected GenericDriverProxy genericDriverProxy;
    /// <summary>
    /// Labels for the eight input and output kinds, each null when its child is missing; protected
    /// so derived pages can reach them.
    /// </summary>
    protected UILabel bitInputLabel;
    protected UILabel bitOutputLabel;
    protected UILabel floatInputLabel;
    protected UILabel floatOutputLabel;
    protected UILabel intInputLabel;
    protected UILabel intOutputLabel;
    protected UILabel numericInputLabel;
    protected UILabel numericOutputLabel;

    /// <summary>
    /// Count inputs, one per kind. Each is null when absent, which every method here treats as a
    /// setting the page doesn't offer.
    /// </summary>
    protected UIInput bitInputCountInput;
    protected UIInput bitOutputCountInput;
    protected UIInput floatInputCountInput;
    protected UIInput floatOutputCountInput;
    protected UIInput intInputCountInput;
    protected UIInput intOutputCountInput;
    protected UIInput numericInputCountInput;
    protected UIInput numericOutputCountInput;

    /// <summary>
    /// Offset inputs, paired by kind with the count inputs above and handled after them in each
    /// method.
    /// </summary>
    protected UIInput bitInputOffsetInput;
    protected UIInput bitOutputOffsetInput;
    protected UIInput floatInputOffsetInput;
    protected UIInput floatOutputOffsetInput;
    protected UIInput intInputOffsetInput;
    protected UIInput intOutputOffsetInput;
    protected UIInput numericInputOffsetInput;
    protected UIInput numericOutputOffsetInput;
}
