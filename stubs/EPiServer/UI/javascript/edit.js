// Stand-in for the CMS edit UI's script (UI/javascript/edit.js): only the property editor functions
// that the project's dialogs call, plainly.
var PropertyEditor = {
    // The dialog has loaded: the focus goes to its first field.
    OnLoad: function () {
        var field = document.querySelector('form input[type=text], form textarea, form select');
        if (field) {
            field.focus();
        }
    },
    // A save was refused: the dialog shows its validation messages, at its top.
    SaveHasError: function () {
        window.scrollTo(0, 0);
    }
};

// The page properties dialog loads the same way.
var PagePropertyEditor = { OnLoad: PropertyEditor.OnLoad };
