/*
 * Options window that collects its seven tab components from named children of background, in
 * order: general, video, audio, controls, instructor, licensing, about. Each tab's position in
 * contents is its tab index.
 */
using UnityEngine;

public class OptionsWindowNG : WindowSidebarContentNG
{
    protected override void Awake()
    {
        base.Awake();

        OWGeneralTabNG contentTab1 = background.transform.Find("GeneralContents").GetComponent<OWGeneralTabNG>();
        OWVideoTabNG contentTab2 = background.transform.Find("VideoContents").GetComponent<OWVideoTabNG>();
        OWAudioTabNG contentTab3 = background.transform.Find("AudioContents").GetComponent<OWAudioTabNG>();
        OWControlsTabNG contentTab4 = background.transform.Find("ControlsContents").GetComponent<OWControlsTabNG>();
        OWInstructorTabNG contentTab5 = background.transform.Find("InstructorContents").GetComponent<OWInstructorTabNG>();
        OWLicensingTabNG contentTab6 = background.transform.Find("LicensingContents").GetComponent<OWLicensingTabNG>();
        OWAboutTabNG contentTab7 = background.transform.Find("AboutContents").GetComponent<OWAboutTabNG>();
        
        contents = new ContentWindowNG[7];
        contents[0] = contentTab1;
        contents[1] = contentTab2;
        contents[2] = contentTab3;
        contents[3] = contentTab4;
        contents[4] = contentTab5;
        contents[5] = contentTab6;
        contents[6] = contentTab7;
        // Only the licensing tab gets an explicit Initialize call here, made after all tabs have
        // been found.
        contentTab6.Initialize();
    }
}
