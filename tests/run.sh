#!/usr/bin/env bash
# ビルドしてすべてのテストを走らせる: C# のテスト (xunit, Mono) と Base.html のテスト (node --test, ヘッドレス Chromium)。
# ユーザーデータ (XDG_CONFIG_HOME) と Mono のレジストリ (MONO_REGISTRY_PATH) は一時フォルダに向け、実際のデータには触れない。
set -euo pipefail
cd "$(dirname "$0")/.."
work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT

XDG_CONFIG_HOME="$work/config" MONO_REGISTRY_PATH="$work/registry" dotnet test tests/AITranslate.Tests

cd tests/page
[ -d node_modules ] || npm ci
node --test
