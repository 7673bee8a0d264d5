/*
 * Registers the page as a listener of _dbA after its controls are built. InitializeData loads
 * proficiency-level content and picks the bottom menu buttons by the user's role. The up and down
 * buttons shift a shared index and reload the content for that index through myTryCatch.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace Lernplattform.Maui.Views
{
    public partial class EditUserPage : BasePage
    {

        public EditUserPage()
        {
            
            InitializeComponent();
            InitializeMuch();
            _dbA.AddListener(this);
            
        }


        public void InitializeData()
        {
            fillProficiencyLevelData();

            // The role check is an exact, case-sensitive match, so any other role, including null,
            // gets BottomMenu_BlankButton4 as the second button.
            if (core.User.Role == "RegisteredUser")
                _buttonManager.SetPreDefinedButtons(BottomMenu_ReturnButton1, BottomMenu_BlankButton, BottomMenu_BlankButton);
            else
                _buttonManager.SetPreDefinedButtons(BottomMenu_ReturnButton1, BottomMenu_BlankButton4, BottomMenu_BlankButton);


        }



        //____________________Proficiency Level______________________
        private int _indexProficiencyLevelData = 0;
        private EditUserPageProficiencyLevel_ContentModel _proficiencyLevelData = new EditUserPageProficiencyLevel_ContentModel();

        //Buttons
        private void ProficiencyLevel_UpButton_Clicked(object sender, EventArgs e) => myTryCatch(() => fillProficiencyLevelData(++_indexProficiencyLevelData));
        /// <summary>
        /// The decrement happens before the call, so from 0 the call receives -1 and the field
        /// keeps that value.
        /// </summary>
        private void ProficiencyLevel_DownButton_Clicked(object sender, EventArgs e) => myTryCatch(() => fillProficiencyLevelData(--_indexProficiencyLevelData));

    }
}
