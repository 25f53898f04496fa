// The composer of MarkdownEditor: a contenteditable element joined to its .NET component.
const tags = { B: 'bold', STRONG: 'bold', I: 'italic', EM: 'italic', CODE: 'inlineCode', H1: 'h1', H2: 'h2', UL: 'ul', BLOCKQUOTE: 'quote', A: 'link', PRE: 'codeBlock' };
const blocks = { h1: 'h1', h2: 'h2', quote: 'blockquote', codeBlock: 'pre' };
const commands = { bold: 'bold', italic: 'italic', ul: 'insertUnorderedList' };

export function initComposer(element, dotNetRef, html, submitMode) {
    element.dotNetRef = dotNetRef;
    setHtml(element, html);
    element.addEventListener('input', () => notify(element));
    element.addEventListener('keydown', (e) => {
        if (e.key === 'Enter' && !e.shiftKey && element.dataset.submitOnEnter === 'true') {
            e.preventDefault();
            dotNetRef.invokeMethodAsync('OnSubmitRequested');
        }
    });
    document.addEventListener('selectionchange', () => {
        if (selectedTexts(element)) {
            element.range = getSelection().getRangeAt(0).cloneRange();
            report(element);
        }
    });
}

export function setHtml(element, html) {
    element.innerHTML = html;
    element.range = null;
}

export function apply(element, action) {
    const selection = getSelection();
    element.focus();
    if (element.range) {
        selection.removeAllRanges();
        selection.addRange(element.range);
    }
    const texts = selectedTexts(element);
    if (!texts) {
        return;
    }
    const active = formatsOf(texts, element).includes(action);
    if (commands[action]) {
        document.execCommand(commands[action]);
    } else if (blocks[action]) {
        document.execCommand('formatBlock', false, active ? 'p' : blocks[action]);
    } else if (active) {
        let enclosing = texts[0];
        while (tags[enclosing.nodeName] !== action) {
            enclosing = enclosing.parentNode;
        }
        const range = document.createRange();
        range.selectNodeContents(enclosing);
        enclosing.replaceWith(range.extractContents());
        selection.removeAllRanges();
        selection.addRange(range);
        notify(element);
    } else if (action === 'link') {
        const url = prompt('Link URL');
        if (url) {
            document.execCommand('createLink', false, url);
        }
    } else if (action === 'inlineCode') {
        const range = selection.getRangeAt(0);
        const code = document.createElement('code');
        code.append(range.extractContents());
        range.insertNode(code);
        selection.selectAllChildren(code);
        notify(element);
    }
    report(element);
}

function notify(element) {
    if (!element.textContent.trim() && !element.querySelector('li')) {
        element.innerHTML = '';
    }
    element.dotNetRef.invokeMethodAsync('OnComposerInput', element.innerHTML);
}

function report(element) {
    const texts = selectedTexts(element);
    element.dotNetRef.invokeMethodAsync('OnActiveFormatsChanged', texts ? formatsOf(texts, element) : []);
}

// The text nodes that the selection covers, or the caret's node; null when the selection is outside the element.
function selectedTexts(element) {
    const selection = getSelection();
    const range = selection.rangeCount ? selection.getRangeAt(0) : null;
    if (!range || !element.contains(range.commonAncestorContainer)) {
        return null;
    }
    const walker = document.createTreeWalker(range.commonAncestorContainer, NodeFilter.SHOW_TEXT);
    const texts = [];
    for (let node = walker.currentNode; node && !range.collapsed; node = walker.nextNode()) {
        if (node.nodeType === Node.TEXT_NODE && node.data.trim() && range.intersectsNode(node)
            && !(node === range.startContainer && range.startOffset === node.length) && !(node === range.endContainer && range.endOffset === 0)) {
            texts.push(node);
        }
    }
    return texts.length ? texts : [range.startContainer];
}

// The toolbar's names of the formats that hold every one of the nodes.
function formatsOf(nodes, element) {
    return nodes.map((node) => {
        const names = [];
        for (; node && node !== element; node = node.parentNode) {
            if (tags[node.nodeName] && !(node.nodeName === 'CODE' && node.parentNode.nodeName === 'PRE')) {
                names.push(tags[node.nodeName]);
            }
        }
        return names;
    }).reduce((all, names) => all.filter((name) => names.includes(name)));
}
