// Base.html をヘッドレス Chromium で動かす。テストが MainWindow の役 (キーの受け渡し) をし、
// https://api.openai.com/** への要求は 127.0.0.1 の OpenAI スタンドイン (stubs/) へ回す。
'use strict';
const { test, before, after } = require('node:test');
const assert = require('node:assert');
const fs = require('fs');
const path = require('path');
const { chromium } = require('playwright-core');
const standIn = require('../../stubs/openai-chat-completions.js');

const html = fs.readFileSync(path.join(__dirname, '../../src/Resources/string/Base.html'), 'utf8');
const KEY = 'sk-test-key';
let browser, server;

before(async () => {
    server = await standIn.start(0, [KEY]);
    browser = await chromium.launch({
        executablePath: process.env.CHROMIUM_PATH || '/usr/bin/chromium',
        args: ['--no-sandbox', '--disable-gpu', '--disable-background-networking', '--disable-component-update', '--disable-sync', '--no-first-run']
    });
});

after(async () => {
    await browser.close();
    server.close();
});

// LoadBaseHtml のようにページを表示し、scheme:lv.trans.key.get への遷移が取りやめになったところで、
// key があれば SendKey のように setKey を呼ぶ (Chromium はこの遷移を外部プロトコルとして中断する)
async function openPage(key) {
    const page = await browser.newPage();
    const sent = [];
    await page.route('https://api.openai.com/**', async route => {
        sent.push(route.request().postDataJSON());
        const url = 'http://127.0.0.1:' + server.address().port + new URL(route.request().url()).pathname;
        await route.fulfill({ response: await route.fetch({ url: url }) });
    });
    const keyAsked = new Promise(resolve => page.on('requestfailed', r => { if (r.url() === 'scheme:lv.trans.key.get') resolve(); }));
    await page.setContent(html);
    await keyAsked;
    if (key !== undefined) await page.evaluate("setKey('" + key.replace(/\\/g, '\\\\').replace(/'/g, "\\'") + "');");
    return { page, sent };
}

async function translate(page, text) {
    await page.fill('#input', text);
    // Chromium が外部プロトコルとして扱った遷移の後はマウス入力が落ちることがあるため、ボタンへ直接 click を送る
    await page.dispatchEvent('#translate', 'click');
    await page.waitForFunction(() => !document.getElementById('translate').disabled);
    return { output: await page.inputValue('#output'), message: await page.textContent('#message') };
}

test('the key handed over by the window translates each text through chat completions', async () => {
    const { page, sent } = await openPage(KEY);
    assert.deepStrictEqual(await translate(page, 'こんにちは、世界'), { output: '[gpt-3.5-turbo] こんにちは、世界', message: '' });
    assert.deepStrictEqual(await translate(page, 'Good morning'), { output: '[gpt-3.5-turbo] Good morning', message: '' });
    assert.strictEqual(sent.length, 2);
    assert.deepStrictEqual(sent[1].messages.map(m => m.role), ['system', 'user']);
    assert.strictEqual(sent[1].messages[1].content, 'Good morning');
    await page.close();
});

test('empty text, or no key yet, gives its message and sends nothing', async () => {
    const { page, sent } = await openPage();
    assert.match((await translate(page, 'Hello')).message, /APIキーの登録/);
    await page.evaluate("setKey('" + KEY + "');");
    assert.match((await translate(page, '  ')).message, /文章を入力してください/);
    assert.strictEqual(sent.length, 0);
    await page.close();
});

test('a key that the API refuses shows its error message', async () => {
    const { page } = await openPage("sk-wrong'key");
    const result = await translate(page, 'Hello');
    assert.strictEqual(result.output, '');
    assert.match(result.message, /Incorrect API key provided: sk-wrong'key\./);
    await page.close();
});
