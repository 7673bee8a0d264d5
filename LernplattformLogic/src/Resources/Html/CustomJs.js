// Script of the question page: the functions the generated question HTML and FrageViewModel call.
// Every message goes through invokeCSharpAction (JavascriptPackages.js) with the id of the question
// on screen; the answer data has the form the question type's SetUserInput reads.

function frageWert(id) {
    var element = document.getElementById(id);
    return element ? element.value : '';
}

function sendAction(action, data) {
    invokeCSharpAction(action, frageWert('FrageId'), data);
}

function istOffen() {
    return frageWert('FrageState') === 'open';
}

// Generated links, images, videos, read-aloud and calculator icons: invokeCSCode(action, data).
function invokeCSCode(action, data) {
    sendAction(action, data);
}

// ---- Called by FrageViewModel ----

var sequenz = [];

function changeDivContent(selector, html) {
    document.querySelector(selector).innerHTML = html;
    // Other selectors only swap a video into the question on screen.
    if (selector !== '#frage') return;
    sequenz = [];
    var textareas = document.querySelectorAll('textarea');
    for (var i = 0; i < textareas.length; i++) resizeTextarea(textareas[i]);

    var antwortDiv = document.querySelector('.antwortDiv');
    if (frageWert('FrageTyp') === 'swipePoolLetters' && antwortDiv && !antwortDiv.firstChild) {
        antwortDiv.innerHTML = "<input type='text' class='inputField buchstabenInput noAnswer' autocomplete='off'" + (istOffen() ? '' : ' disabled') + '>';
    }
}

function setDeviceHeight(height) {
    if (height > 0) document.getElementById('frage').style.height = height + 'px';
}

function saveUserInput() {
    sendAction('saveUserInputAction', getUserInput());
}

// ---- Buttons ----

// Freitext: resolve() shows the solution, resolve(true) / resolve(false) sends the learner's own verdict.
function resolve(korrekt) {
    if (!istOffen()) return;
    if (frageWert('FrageTyp') === 'freitext') {
        if (korrekt === undefined) {
            document.querySelector('.freitextLoesung').classList.remove('hidden');
            return;
        }
        sendAction('resolveAction', (korrekt ? 'true|' : 'false|') + document.querySelector('.freitextAntwort').value);
        return;
    }
    sendAction('resolveAction', getUserInput());
}

function nextFrage() {
    sendAction('nextFrageAction', getUserInput());
}

function previousFrage() {
    sendAction('previousFrageAction', getUserInput());
}

function fragenuebersicht() {
    sendAction('fragenuebersichtAction');
}

function fehlerMelden() {
    sendAction('fehlerMeldenAction');
}

function hinweisButton() {
    sendAction('showHinweis');
}

function fragemerken() {
    var zeichen = document.querySelector('.bookmark-copy-u-vereinigungsmenge-1');
    if (zeichen) zeichen.style.visibility = zeichen.style.visibility === 'hidden' ? 'visible' : 'hidden';
    sendAction('frageMerkenAction');
}

function fragemarkieren() {
    var stern = document.querySelector('.frageMarkiert .star');
    if (stern) stern.style.fill = stern.style.fill === 'rgb(255, 255, 255)' ? '#EFCE4A' : '#FFFFFF';
    sendAction('frageMarkierenAction');
}

function resizeTextarea(textarea) {
    textarea.style.height = 'auto';
    textarea.style.height = textarea.scrollHeight + 'px';
}

// ---- Answers ----

// MultipleChoice and AnswerVariation: the checkbox image of an answer carries its obj_id.
function multiplechoice_answerClicked(event) {
    var antwort = event.currentTarget;
    if (!istOffen() || antwort.getAttribute('disabled') === 'true' || event.target.closest('.noAction')) return;

    var bild = antwort.querySelector('.multipleChoiceAntwortCheckboxImage');
    var an = bild.style.visibility !== 'visible';
    if (an && multipleChoiceOnlyOneAnswerPossible) {
        var alle = document.querySelectorAll('.multipleChoiceAntwortCheckboxImage');
        for (var i = 0; i < alle.length; i++) alle[i].style.visibility = 'hidden';
    }
    bild.style.visibility = an ? 'visible' : 'hidden';
    saveUserInput();
}

// Select and Zuordnung: opens a dropdown, or takes the clicked item.
function dropboxClick(event) {
    var dropdown = event.currentTarget;
    if (!istOffen()) return;

    var item = event.target.closest('.dropdown-item');
    if (item) {
        var items = dropdown.querySelectorAll('.dropdown-item');
        for (var i = 0; i < items.length; i++) items[i].classList.remove('d-itemActive');
        item.classList.add('d-itemActive');
        dropdown.querySelector('.dropdown-itemSelected').innerHTML = item.innerHTML;
        dropdown.classList.remove('open');
        saveUserInput();
        return;
    }

    var offen = dropdown.classList.contains('open');
    var alle = document.querySelectorAll('.dropdown.open');
    for (var j = 0; j < alle.length; j++) alle[j].classList.remove('open');
    if (!offen) dropdown.classList.add('open');
}

// Image and sequence types: an element with an id inside the antwortDiv is an answer, its id the
// answer's obj_id (as the MultipleChoice checkbox). These types send each change at once, as their
// SetUserInput adds or removes one answer per message.
document.addEventListener('click', function (event) {
    var typ = frageWert('FrageTyp');
    var item = event.target.closest('.antwortDiv [id]');
    if (!item || !istOffen() || ['imageSelection', 'multiImageSelection', 'swipePool', 'textSequenz', 'imageSwipe'].indexOf(typ) < 0) return;

    if (typ === 'imageSwipe') {
        // Left half of the image = position 0, right half = 1; each image is swiped once.
        if (item.classList.contains('selected')) return;
        var rect = item.getBoundingClientRect();
        var position = event.clientX < rect.left + rect.width / 2 ? 0 : 1;
        item.classList.add('selected', position ? 'rechts' : 'links');
        sendAction('saveUserInputAction', item.id + '#' + position + '#' + (item.getAttribute('correct') || -1));
        return;
    }
    if (typ === 'imageSelection') {
        var alle = document.querySelectorAll('.antwortDiv .selected');
        for (var i = 0; i < alle.length; i++) alle[i].classList.remove('selected');
    }
    var an = item.classList.toggle('selected');
    if (typ === 'imageSelection' || typ === 'multiImageSelection') {
        sendAction('saveUserInputAction', an + '|' + item.id);
    } else if (typ === 'swipePool') {
        sendAction('saveUserInputAction', (an ? 'add:' : 'remove:') + item.id);
    } else {
        // textSequenz: the click order is the answer; the number shows the place.
        if (an) sequenz.push(item.id);
        else sequenz.splice(sequenz.indexOf(item.id), 1);
        item.removeAttribute('data-nr');
        for (var j = 0; j < sequenz.length; j++) document.getElementById(sequenz[j]).setAttribute('data-nr', j + 1);
        saveUserInput();
    }
});

// SwipePoolLetters: each typed letter is "add:X", each deleted one "remove".
document.addEventListener('input', function (event) {
    var feld = event.target;
    if (!feld.classList.contains('buchstabenInput')) return;
    var alt = feld.getAttribute('data-alt') || '';
    var neu = feld.value;
    var gleich = 0;
    while (gleich < alt.length && gleich < neu.length && alt[gleich] === neu[gleich]) gleich++;
    for (var i = gleich; i < alt.length; i++) sendAction('saveUserInputAction', 'remove');
    for (var j = gleich; j < neu.length; j++) sendAction('saveUserInputAction', 'add:' + neu[j]);
    feld.setAttribute('data-alt', neu);
});

// Typed answers are saved when a field is left.
document.addEventListener('change', function (event) {
    if (event.target.matches('.inputField:not(.buchstabenInput), .freitextAntwort')) saveUserInput();
});

// The whole answer of the question on screen, as its SetUserInput reads it; '' for the types that
// send each change at once.
function getUserInput() {
    var i, data = '';
    switch (frageWert('FrageTyp')) {
        case 'multiplechoice':
        case 'answerVariation':
            // "id1;id2;"
            var bilder = document.querySelectorAll('.multipleChoiceAntwortCheckboxImage');
            for (i = 0; i < bilder.length; i++) if (bilder[i].style.visibility === 'visible') data += bilder[i].id + ';';
            return data;
        case 'freitext':
            var antwort = document.querySelector('.freitextAntwort');
            return antwort ? antwort.value : '';
        case 'input':
            // "fieldid♠value♦…", nothing while all fields are empty
            var felder = document.querySelectorAll('.inputField');
            var leer = true;
            for (i = 0; i < felder.length; i++) {
                data += felder[i].getAttribute('fieldid') + '♠' + felder[i].value + '♦';
                leer = leer && felder[i].value === '';
            }
            return leer ? '' : data;
        case 'select':
        case 'zuordnung':
            // "setid or Nr♠correct♠chosen Nr♦…", "undefined" for a gap left open
            var dropdowns = document.querySelectorAll('.dropdown');
            for (i = 0; i < dropdowns.length; i++) {
                var aktiv = dropdowns[i].querySelector('.d-itemActive');
                data += (dropdowns[i].getAttribute('setid') || dropdowns[i].getAttribute('frageid')) + '♠' +
                    dropdowns[i].getAttribute('correct') + '♠' + (aktiv ? aktiv.getAttribute('aswerid') : 'undefined') + '♦';
            }
            return data;
        case 'textSequenz':
            return sequenz.join(';');
    }
    return data;
}
